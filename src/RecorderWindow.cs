using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;
using Parse;

/// <summary>
/// Recorder window.
/// 
/// Takes the feed of something and saves a	photo or video to file.
/// </summary>
public class RecorderWindow : UIState
{
	public static RecorderWindow Instance { get; private set; }

	/// <summary>
	/// The webcam texture attached to the image
	/// </summary>
	private WebCamTexture m_webcamTexture;

	/// <summary>
	/// The render texture that the field is attached to
	/// </summary>
	public RawImage RenderWindow;

	/// <summary>
	/// The source that shows the static before recording begins
	/// </summary>
    private AudioSource m_staticSource;

	/// <summary>
	/// The flag that is set when recording begins
	/// </summary>
    private bool m_recording = false;

	/// <summary>
	/// The render texture for the buffer
	/// </summary>
	private RenderTexture	m_renderTexture;

	/// <summary>
	/// The conversion texture for the buffer
	/// </summary>
	private Texture2D		m_conversionTexture;

	/// <summary>
	/// The picture taken with the front camera
	/// </summary>
	private Texture2D		m_frontCamPic;

	/// <summary>
	/// The minimum light level on the screen
	/// </summary>
	public float MinLightLevel = .3f;

	/// <summary>
	/// The maximum light level on the screen
	/// </summary>
	public float MaxLightLevel = .8f;

	/// <summary>
	/// The frequency of light checks
	/// </summary>
	public float LightCheckFrequency = 1f;

	/// <summary>
	/// The recording width - equals the screen width by default
	/// </summary>
	public int RecordingWidth = Screen.width;

	/// <summary>
	/// The recording height - equals the screen height by default
	/// </summary>
	public int RecordingHeight = Screen.height;

	/// <summary>
	/// The state text
	/// </summary>
	public Text State;

	/// <summary>
	/// The mic source that picks up the sound
	/// </summary>
	public AudioSource MicSource;

	/// <summary>
	/// The date text to display if enabled
	/// </summary>
	public Text DateText;

	/// <summary>
	/// The watermark text
	/// </summary>
	public Text Watermark;

	/// <summary>
	/// The video controller
	/// </summary>
	public MediaPlayerCtrl VideoController;

	/// <summary>
	/// The main camera light.
	/// </summary>
	public Light MainCameraLight;

	/// <summary>
	/// The front camera light.
	/// </summary>
	public Light FrontCameraLight;

	private string	m_mainCamName = string.Empty;
	private string	m_frontCamName = string.Empty;
	private bool 	m_usingMain = true;

	/// <summary>
	/// The audio overlay to play during recording
	/// </summary>
	public AudioClip AudioOverlay;

	/// <summary>
	/// The start time
	/// </summary>
	private DateTime m_startTime;

	/// <summary>
	/// The playback button
	/// </summary>
	public Button PlaybackButton;

	/// <summary>
	/// The V FX script
	/// </summary>
	private OLDTVScreen			m_vfx;

	/// <summary>
	/// The normal saturation value for the VFX
	/// </summary>
	private float		m_normalSaturation = .2f;

	/// <summary>
	/// The mouse position when is being pulled down
	/// </summary>
	private Vector3 				m_downPosition;

	/// <summary>
	/// The flag to determine whether or not we are dragging
	/// </summary>
	private bool					m_isDragging;

	/// <summary>
	/// The recording timer
	/// </summary>
	private float 					m_recTimer;

	/// <summary>
	/// The time that the light test occurs
	/// </summary>
	private float 					m_lightTestTimer = .5f;

	/// <summary>
	/// The record button.
	/// </summary>
	public Button RecordButton;

	/// <summary>
	/// The android storage path.
	/// </summary>
	private string m_androidStoragePath = string.Empty;

	/// <summary>
	/// The flag that states whether or not we have flipped to portrait mode yet
	/// </summary>
	private bool	m_hasFlipped;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		Instance = this;

		m_staticSource = GetComponent<AudioSource>();

		StartCoroutine(SlowStart());
	}

	/// <summary>
	/// Slow start for Everyplay stuff
	/// </summary>
	/// <returns>The start.</returns>
	private IEnumerator SlowStart()
	{
		// Waits one frame so other objects have run their Start before Everyplay and the VFX
		// lookup are set up.
		yield return null;

		//Set up our callbacks
		Everyplay.ReadyForRecording += HandleReadyForRecording;

		// Call this to initialize Everyplay so that it will submit your API keys
		Everyplay.Initialize();

		//Get the VFX script
		m_vfx = FindObjectOfType<OLDTVScreen>();
		if(m_vfx == null)
		{
			Debug.LogError("OLDTVScreen wasn't found!!");
		}
		else
		{
			// Remembers the scene's saturation so UpdateVFX can restore it after black and white
			// is turned off.
			m_normalSaturation = m_vfx.screenSaturation;
		}

		// Forces the mouse down/drag/up events to fire when a touch is registered
		Input.simulateMouseWithTouches = true;

		// The capture targets are sized from RecordingWidth/Height; GetRender reads back exactly
		// that rect, so both textures must stay the same size.
		m_renderTexture = new RenderTexture(RecordingWidth, RecordingHeight, 24);
		m_conversionTexture = new Texture2D(RecordingWidth, RecordingHeight);

		StartCoroutine(InitWebcam());

		// One more frame so InitWebcam has begun before the VFX settings are applied.
		yield return null;

		UpdateVFX();

		StartCoroutine(HandleAds(false));

		//Get the Android Storage paths just in case we're on Android
		AndroidNativeUtility.InternalStoragePathLoaded += HandleInternalStoragePathLoaded;
		AndroidNativeUtility.ExternalStoragePathLoaded += HandleExternalStoragePathLoaded;
		// Both paths are requested; the external one wins, and the internal one is kept only if no
		// external path has arrived.
		AndroidNativeUtility.Instance.GetExternalStoragePath();
		AndroidNativeUtility.Instance.GetInternalStoragePath();

		StartCoroutine(AndroidAdjustScreen());

		Everyplay.SetDisableSingleCoreDevices(false);

		//Set up the picker on IOS to play the video back
		IOSCamera.OnVideoPathPicked += HandleOnVideoPathPicked;
	}

	/// <summary>
	/// Handles the OnVideoPathPicked event for IOS.
	/// </summary>
	/// <param name="path">The picked video's path.</param>
	private void HandleOnVideoPathPicked(string path)
	{
		// An empty path means the picked video could not be resolved to a file on the device.
		if(path == string.Empty)
		{
			Toolbar.ShowOSMessage("Bummer!", "We aren't able to play the selected video.\r\n\r\nDue to technical limitations. Only videos physically stored on your device can be imported. Download the video you selected from iCloud and try again.");
		}
		else
		{
			StartCoroutine(DelayPlayback(path));
		}
	}

	private IEnumerator DelayPlayback(string path)
	{
		// Delays the load one frame so it does not run inside the picker callback.
		yield return null;
		
		VideoController.OnReady = VideoReady;
		VideoController.OnEnd = VideoComplete;
		VideoController.m_bLoop = false;
		VideoController.Load("file:/" + path);
		Debug.Log ("path is file:/" + path);
	}

	/// <summary>
	/// the callback for when the video is ready to play
	/// </summary>
	private void VideoReady()
	{
		//Don't play the video if we are recording
		if(m_recording)
		{
			return;
		}
		
		// Cleared so a second ready event for the same load cannot start another recording.
		VideoController.OnReady = null;
		RenderWindow.enabled = false;
		// Playing an imported video records it through the normal recording path, so the record
		// button is locked until UnloadVideo.
		ToggleRecording(RecordButton);
		VideoController.Play();
		RecordButton.interactable = false;

		//Crank up the lights
		MainCameraLight.intensity = MaxLightLevel * 2;
		FrontCameraLight.intensity = MaxLightLevel * 2;
	}
	
	/// <summary>
	/// The callback when the video is finished playing
	/// </summary>
	private void VideoComplete()
	{
		//Nothing to stop if we aren't recording
		if(!m_recording)
		{
			return;
		}
		
		// Cleared first so a repeated end event cannot toggle recording back on.
		VideoController.OnEnd = null;
		ToggleRecording(RecordButton);

		//Restore the light
		MainCameraLight.intensity = (MaxLightLevel + MinLightLevel) / 2;
		FrontCameraLight.intensity = (MaxLightLevel + MinLightLevel) / 2;

		// Unloading is delayed half a second, after StopRecording has been issued.
		Invoke("UnloadVideo", .5f);
	}

	private void UnloadVideo()
	{
		VideoController.UnLoad();
		RenderWindow.enabled = true;
		RecordButton.interactable = true;
	}

	/// <summary>
	/// Handles the external storage path being loaded.
	/// </summary>
	/// <param name="path">The external storage path.</param>
	private void HandleExternalStoragePathLoaded(string path)
	{
		AndroidNativeUtility.ExternalStoragePathLoaded -= HandleExternalStoragePathLoaded;
		m_androidStoragePath = path;
	}

	/// <summary>
	/// Handles the internal storage path being loaded.
	/// </summary>
	/// <param name="path">The internal storage path.</param>
	private void HandleInternalStoragePathLoaded(string path)
	{
		AndroidNativeUtility.InternalStoragePathLoaded -= HandleInternalStoragePathLoaded;
		// The external path has priority; the internal one is only a fallback.
		if(m_androidStoragePath == string.Empty)
		{
			m_androidStoragePath = path;
		}
	}

	/// <summary>
	/// Handles the ready for recording callback.
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	private void HandleReadyForRecording(bool enabled)
	{
	}
	
	/// <summary>
	/// Handles the app focus changing.
	/// </summary>
	/// <param name="focused">If set to <c>true</c> focused.</param>
	private void OnApplicationFocus(bool focused)
	{
		// Regaining focus rebuilds the webcam texture and may show an ad.
		if(focused)
		{
			//Restore the webcam feed
			StartCoroutine(InitWebcam());

			StartCoroutine(HandleAds(false));
		}
	}

	/// <summary>
	/// Handles the ads.
	/// </summary>
	/// <returns>The ads.</returns>
	private IEnumerator HandleAds(bool forceIAP)
	{
		// Users with the master pack never see ads or upgrade offers.
		if(LocalUser.Instance.HasMasterpack)
		{
			//No ads for you!
			yield break;
		}

		//Is this the first time the user is logging on?
		bool firstTime = SaveSystem.GetBool("Virgin", true);
		// The very first run shows nothing and only clears the flag.
		if(firstTime)
		{
			SaveSystem.SetBool("Virgin", false);
			yield break;			
		}

        // Fetch the value of "MaxAdMinutes" from our config, which defaults to five minutes if unset
        double maxMinutes;
        if (!ParseConfig.CurrentConfig.TryGetValue<double>("MaxAdMinutes", out maxMinutes))
        {
            maxMinutes = 5;
        }
		
		//Pull the last ad
		DateTime lastAd = SaveSystem.GetDate("LastAd", DateTime.MinValue);
		// With no stored date, lastAd is DateTime.MinValue, so minutes is huge and an ad is due.
		double minutes = DateTime.Now.Subtract(lastAd).TotalMinutes;
		
		//Did we just get out of an IAP? If so we don't want to do ads yet
		if(forceIAP && minutes < 1)
		{
			yield break;
		}
		
		if(minutes < maxMinutes)
		{
			yield break;
		}

		// The timestamp is written before the wait so overlapping calls within the interval stop
		// at the check above.
		SaveSystem.SetDate("LastAd", DateTime.Now);

		//Spinlicate it!
        yield return new WaitForSeconds(0.25f);

        float odds;
        if (!ParseConfig.CurrentConfig.TryGetValue<float>("IAPOdds", out odds))
        {
            odds = 0.25f;
        }
		
		//Show an ad or an IAP!
		if(forceIAP || UnityEngine.Random.Range(0f, 1f) < odds)
		{
			Toolbar.Instance.PushIAPMenu();
		}
		else
		{
            //Show an interstitial ad
            BelmelorAdManager.Instance.ShowInterstitial();
        }
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		Destroy(m_renderTexture);
		Destroy(m_conversionTexture);
		if(m_webcamTexture != null)
		{
			m_webcamTexture.Stop();
			Destroy(m_webcamTexture);
		}

		Everyplay.ReadyForRecording -= HandleReadyForRecording;
		AndroidNativeUtility.InternalStoragePathLoaded -= HandleInternalStoragePathLoaded;
		AndroidNativeUtility.ExternalStoragePathLoaded -= HandleExternalStoragePathLoaded;
		IOSCamera.OnVideoPathPicked -= HandleOnVideoPathPicked;
	}

	/// <summary>
	/// Coming back to this window reapplies the settings, which the settings menu may have changed,
	/// and restarts the camera.
	/// </summary>
	protected override void OnUnsupressed ()
	{
		base.OnUnsupressed ();

		UpdateVFX();

		StartCoroutine(InitWebcam());
	}

	/// <summary>
	/// Covering this window ends a recording in progress so it is saved.
	/// </summary>
	protected override void OnSupression ()
	{
		base.OnSupression ();

		//If we're in progress, stop recording
		if(m_recording)
		{
			ToggleRecording(RecordButton);
		}
	}
	
	/// <summary>
	/// Updates the VFX.
	/// </summary>
	private void UpdateVFX()
	{
		if(m_vfx == null)
		{
			return;
		}

		if(LocalUser.Instance.BlackAndWhite)
		{
			// Saturation 1 gives the black and white look.
			m_vfx.screenSaturation = 1f;
		}
		else
		{
			m_vfx.screenSaturation = m_normalSaturation;
		}
		
		Watermark.gameObject.SetActive(LocalUser.Instance.ShowWatermark);
	}

	/// <summary>
	/// The flag for flashlight.
	/// </summary>
	/// <param name="button">Button.</param>
	public void ToggleLight(Button button)
	{
		FlashlightPlugin plugin = FlashlightPlugin.GetInstance();
		if(plugin.IsOn)
		{
			plugin.SetFlashlightOff();
			// The sprite change is deferred a frame, after the button's own click handling.
			StartCoroutine(SetButtonToState(button, null));
		}
		else
		{
			plugin.SetFlashlightOn();
			StartCoroutine(SetButtonToState(button, button.spriteState.pressedSprite));
		}

		//Make sure it's set on the back camera
		if(plugin.IsOn && !m_usingMain)
		{
			FlipCam();
		}
	}

	private IEnumerator SetButtonToState(Button button, Sprite img)
	{
		yield return null;
		button.image.overrideSprite = img;
	}
	
	/// <summary>
	/// Inits the webcam.
	/// </summary>
	/// <returns>The webcam.</returns>
	private IEnumerator InitWebcam()
	{
		// Both permissions are requested before any camera is opened.
		yield return Application.RequestUserAuthorization (UserAuthorization.WebCam);
		yield return Application.RequestUserAuthorization (UserAuthorization.Microphone);

		// Camera names are chosen once; later calls reuse them.
		if(m_mainCamName == string.Empty)
		{
			//Initially, we're going to use the back camera
			if(WebCamTexture.devices.Length == 0)
			{
				Debug.LogError("No Cameras!!");
				yield break;
			}
			// With one device there is no front camera name, so FlipCam does nothing.
			if(WebCamTexture.devices.Length == 1)
			{
				m_mainCamName = WebCamTexture.devices[0].name;
			}
			else if(WebCamTexture.devices[0].isFrontFacing)
			{
				//Android & most iPods/iPads
				m_mainCamName = WebCamTexture.devices[1].name;
				m_frontCamName = WebCamTexture.devices[0].name;
			}
			else
			{
				//IPhones
				m_mainCamName = WebCamTexture.devices[0].name;
				m_frontCamName = WebCamTexture.devices[1].name;
			}
		}

		// The previous texture is stopped and destroyed before a new one is made, releasing the
		// device.
		if(m_webcamTexture != null)
		{
			m_webcamTexture.Stop();
			Destroy(m_webcamTexture);
			m_webcamTexture = null;
			RenderWindow.texture = null;
		}

		string camName = m_mainCamName;
		if(!m_usingMain)
		{
			camName = m_frontCamName;
		}

		int camHeight = 480;
		int camWidth = 640;
		// 640x480 at 24 fps is only a requested size.
		m_webcamTexture = new WebCamTexture(camName, camWidth, camHeight, 24);
		m_webcamTexture.wrapMode = TextureWrapMode.Clamp;
		
		RenderWindow.texture = m_webcamTexture;
		RenderWindow.material.mainTexture = m_webcamTexture;
		
		m_webcamTexture.Play();

		//Flip the camera?
		if(LocalUser.Instance.FlipCamera && !m_hasFlipped)
		{
			Vector3 ea = RenderWindow.transform.eulerAngles;
			ea.x += 180f;
			RenderWindow.transform.eulerAngles = ea;
			m_hasFlipped = true;
		}
		else if(!LocalUser.Instance.FlipCamera && m_hasFlipped)
		{
			Vector3 ea = RenderWindow.transform.eulerAngles;
			ea.x -= 180f;
			RenderWindow.transform.eulerAngles = ea;
			m_hasFlipped = false;
		}
	}

	/// <summary>
	/// Adjusts screen for android to fix its issues at high resolutions
	/// </summary>
	/// <returns>The adjust screen.</returns>
	private IEnumerator AndroidAdjustScreen()
	{
		//Wait 2 frames
		yield return null;
		yield return null;

		// Waits until InitWebcam has created the texture.
		while(m_webcamTexture == null)
		{
			yield return null;
		}

		// When the feed is not reported as vertically mirrored, the window is turned 180 degrees
		// about x once at startup.
		if(!m_webcamTexture.videoVerticallyMirrored)
		{
			Vector3 ea = RenderWindow.transform.eulerAngles;
			ea.x -= 180f;
			RenderWindow.transform.eulerAngles = ea;
		}
	}
	
	/// <summary>
	/// Update
	/// </summary>
	private void Update()
	{
		// Lighting is checked every LightCheckFrequency seconds; the timer starts at 0.5, so the
		// first check comes half a second sooner.
		m_lightTestTimer += Time.deltaTime;
		if(m_lightTestTimer > LightCheckFrequency)
		{
			StartCoroutine(AdjustLighting());
			m_lightTestTimer = 0f;
		}

		if(m_recording)
		{
			m_recTimer += Time.deltaTime;
			TimeSpan span = TimeSpan.FromSeconds(m_recTimer);
			// Minutes wrap at 60 because TimeSpan.Minutes excludes hours.
			Toolbar.Instance.RecTimer.text = "REC " + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
		}

		if(LocalUser.Instance.ShowDateInMovie != DateText.gameObject.activeInHierarchy)
		{
			DateText.gameObject.SetActive(LocalUser.Instance.ShowDateInMovie);
		}

		if(LocalUser.Instance.ShowDateInMovie)
		{
			DateText.text =  DateTime.Now.ToString("hh:mm tt") + "\r\n" + LocalUser.Instance.Date.ToString("MMM. dd yyyy").ToUpper();
		}

		if(m_isDragging)
		{
			// The drag is measured from the press point in window heights, and added every frame
			// while held, so noise keeps growing while the finger is away from the start.
			float diffY = (Input.mousePosition - m_downPosition).y / RenderWindow.rectTransform.rect.height;

			m_vfx.noiseMagnetude += diffY * .05f;

			if(Input.GetMouseButtonUp(0))
			{
				m_isDragging = false;
			}
		}
		else if(Input.GetMouseButtonDown(0))
		{
			m_isDragging = true;
			m_downPosition = Input.mousePosition;
		}
	}

	/// <summary>
	/// Adjusts the category 1 lighting for visibility
	/// </summary>
	/// <returns>The lighting.</returns>
	private IEnumerator AdjustLighting()
	{
		if(m_recording)
		{
			//We do not adjust the lighting during recording
			yield break;
		}

		//Brightness is off?
		if(LocalUser.Instance.Brightness > 0)
		{
			Debug.LogError("Brightness = " + LocalUser.Instance.Brightness);
			MainCameraLight.intensity = Mathf.Lerp(MinLightLevel, MaxLightLevel, LocalUser.Instance.Brightness / 3.0f);
			FrontCameraLight.intensity = Mathf.Lerp(MinLightLevel, MaxLightLevel, LocalUser.Instance.Brightness / 3.0f);
			yield break;
		}

		// Renders at end of frame so the screen content is complete.
		yield return new WaitForEndOfFrame();

		m_lightTestTimer = 0f;
		
		Texture2D screen = GetRender();
		
		if(screen == null)
		{
			yield break;
		}

		yield return null;

		// Only the bottom-left 8x8 pixels are sampled; darker pixels give a higher level and so
		// more light.
		Color[] colors = screen.GetPixels(0, 0, 8, 8);
		
		float level = 0;
		for(int i = 0; i < colors.Length; ++i)
		{
			level += colors[i].grayscale;	
		}
		
		level /= colors.Length;
		
		level = 1 - level;
		
		//Set the main light
		if(m_usingMain)
		{
			MainCameraLight.intensity = Mathf.Lerp(MinLightLevel, MaxLightLevel, level);
		}
		else
		{
			FrontCameraLight.intensity = Mathf.Lerp(MinLightLevel, MaxLightLevel, level);
		}
	}

	/// <summary>
	/// The button to toggle recording
	/// </summary>
	/// <param name="button">The record button.</param>
	public void ToggleRecording(Button button)
	{
		// Starting sets m_recording at once, while StartRecording starts Everyplay a few frames
		// later.
		if(!m_recording)
		{
			//Test and see if this supports recording
			if(!Everyplay.IsRecordingSupported())
			{
				//Not supported to pop up a message telling the user that they can still take photos
				Toolbar.ShowOSMessage("Uh Oh!", "Unfortunately your device doesn't support recording. However you can still take cool retro pics!");
				return;
			}

			StartCoroutine(SetButtonToState(button, button.spriteState.pressedSprite));

			Debug.LogError("BEGIN RECORDING");
			StartCoroutine(StartRecording());
			m_staticSource.Play();
			m_recording = true;
			m_recTimer = 0f;

			Toolbar.Instance.RecTimer.color = Color.red;
			Toolbar.Instance.RecTimer.gameObject.SetActive(true);
			Toolbar.Instance.RecTimer.text = "REC 00:00";
			
			State.gameObject.SetActive (true);

            // The button used is kept so video playback and suppression can toggle recording with
            // it.
            RecordButton = button;

			//Disable Playback
			PlaybackButton.interactable = false;
		}
		else
		{
			Debug.LogError("END RECORDING");

			Toolbar.Instance.RecTimer.gameObject.SetActive(false);
			State.gameObject.SetActive (false);
			
			// Recording is stopped before the metadata and copy, because the copy waits for the
			// session mp4 file.
			Everyplay.FaceCamStopSession();
			Everyplay.StopRecording();
			
			Everyplay.SetMetadata ("date", DateText.text);

			// The mic plays only once StartRecording has started the recording, so only then is there
			// a movie to copy.
			bool started = MicSource.isPlaying;
			MicSource.Stop();
			// Assumes at least one microphone, the same device StartRecording used.
			Microphone.End(Microphone.devices[0]);

			m_staticSource.Stop();

			if(started)
			{
				StartCoroutine(CopyVideoToCameraRoll());
			}
			else
			{
				PlaybackButton.interactable = true;
			}

			m_recording = false;

			//Count the video and mark the user for syncing
			CloudUser.InstanceSDK.Anonymous.RecordedVids++;
			CloudUser.InstanceSDK.Anonymous.Dirty = true;
			
			//Pull up an ad :(
			StartCoroutine(HandleAds(true));

			if(SaveSystem.GetBool("SaveTutorialShown", false) == false)
			{
				Toolbar.ShowOSMessage("Radical!", "Your videos will be copied to the Movies folder on your device.");
				SaveSystem.SetBool("SaveTutorialShown", true);
			}
		}
	}

    /// <summary>
    /// Gets the render.
    /// </summary>
    /// <returns>The render.</returns>
    private Texture2D GetRender()
    {
        if (m_webcamTexture == null)
        {
            return null;
        }
        if (Camera.main == null)
        {
            return null;
        }

        Camera c = Camera.main;

        // The main camera renders into m_renderTexture and is then reset so normal screen
        // rendering continues.
        c.targetTexture = m_renderTexture;
        c.Render();
        RenderTexture.active = m_renderTexture;
        // The returned texture is shared and overwritten on every call.
        m_conversionTexture.ReadPixels(new Rect(0, 0, RecordingWidth, RecordingHeight), 0, 0);
        c.targetTexture = null;
        RenderTexture.active = null;

        return m_conversionTexture;
    }

    /// <summary>
    /// The co-routine to start recording
    /// </summary>
    /// <returns></returns>
    private IEnumerator StartRecording()
    {
        //Start the mic
		MicSource.clip = Microphone.Start(Microphone.devices[0], true, 10 * 60, 32000);

		yield return null;

		yield return null;

		yield return null;

		// Gives the microphone a few frames and 0.1 s to start before playing it back.
		yield return new WaitForSeconds(.1f);

		// A recording stopped during the wait is not started.
		if(!m_recording)
		{
			yield break;
		}

		//End any other singleton sounds
		try
		{
			BelmelorNative.Instance.MuteAudio();
		}
		catch(Exception e)
		{
			Toolbar.ShowOSMessage("Error", e.Message);
		}

		MicSource.volume = 1;
		MicSource.Play();
		
		Everyplay.StartRecording();
    }
	
	/// <summary>
	/// Copies the video to the camera roll.
	/// </summary>
	/// <returns>The video to camera roll.</returns>
	private IEnumerator CopyVideoToCameraRoll()
	{
		string path = Path.Combine(Application.temporaryCachePath, "sessions");
		// Polls every frame until Everyplay creates the sessions folder; only the first subfolder
		// and first mp4 are used.
		while(!Directory.Exists(path))
		{
			yield return null;
		}
		string[] folders = Directory.GetDirectories(path);
		if(folders.Length > 0)
		{
			path = folders[0];
		}

		//Find the video file
		string file = string.Empty;
		do
		{
			yield return null;
			
			string[] files = Directory.GetFiles(path, "*.mp4");
			if(files.Length > 0)
			{
				file = files[0];
			}
		}
		while(file == string.Empty);
		
		yield return null;

		// Videos go to a RetroVHS folder under the movies folder.
		string destination = Path.Combine(BelmelorNative.Instance.MoviesFolder, "RetroVHS");
		if(!Directory.Exists(destination))
		{
			try
			{
				Directory.CreateDirectory(destination);
			}
			catch(Exception e)
			{
				Toolbar.ShowOSMessage("Error Saving Movie", e.Message);
				BelmelorNative.Instance.ResumeAudio();
				PlaybackButton.interactable = true;
				yield break;
			}
		}

		try
		{
			BelmelorNative.Instance.ResumeAudio();

			// The name is the current UTC file time, so each copy gets a new file.
			destination = Path.Combine(destination, DateTime.Now.ToFileTimeUtc() + ".mp4");
			File.Copy(file, destination);
			BelmelorNative.Instance.AndroidRegisterMediaFile(destination);
		}
		catch(Exception e)
		{
			Toolbar.ShowOSMessage("Error", e.Message);
		}

		//Allow playback
		PlaybackButton.interactable = true;
	}

    /// <summary>
    /// Zooms the camera in
    /// </summary>
    public void ZoomIn()
    {
        StartCoroutine(DoZoom(-.005f));
    }

    private IEnumerator DoZoom(float delta)
    {
        // Zoom runs while the press is held and keeps the uv width between 0.05 and 1, centered:
        // width 0.8 gives x 0.1.
        while (Input.GetMouseButton(0) && 
			(RenderWindow.uvRect.width + delta > .05f && RenderWindow.uvRect.width + delta < 1f) )
        {
            Rect r = RenderWindow.uvRect;

            r.width = RenderWindow.uvRect.width + delta;
            r.height = RenderWindow.uvRect.height + delta;
            r.x = (1 - r.width) * 0.5f;
            r.y = (1 - r.height) * 0.5f;

            RenderWindow.uvRect = r;

            yield return null;
        }
    }

    /// <summary>
    /// Zooms the camera out
    /// </summary>
    public void ZoomOut()
    {
        StartCoroutine(DoZoom(.005f));
    }

	/// <summary>
	/// Takes the pic.
	/// </summary>
	public void TakePic()
	{
		StartCoroutine(DoTakePic());
	}
	
	/// <summary>
	/// Does the take pic
	/// </summary>
	/// <returns>coroutine.</returns>
	private IEnumerator DoTakePic()
	{
		yield return null;

		yield return new WaitForEndOfFrame();
		
		bool success = false;
        // Retries each frame until a render is available, e.g. before the webcam exists.
        do
        {
            Texture2D pic = GetRender();
            if(pic != null)
            {
			    AndroidCamera.Instance.SaveImageToGallery(pic, "Screenshot");
                success = true;
            }
            else
            {
                yield return null;
            }
		}
        while (!success);
	}

    /// <summary>
    /// Flips the cam.
    /// </summary>
    public void FlipCam()
    {
		//Is there a second cam?
		if(m_frontCamName == string.Empty)
		{
			return;
		}

        m_usingMain = !m_usingMain;
		
		if(m_webcamTexture != null)
		{
        	m_webcamTexture.Stop();
		}

        // InitWebcam waits on permission requests before replacing the texture, so the check below
        // still sees the old texture.
        StartCoroutine(InitWebcam());

        //Flip the UVs
		if(m_webcamTexture.videoVerticallyMirrored)
		{
			Vector3 ea = RenderWindow.transform.eulerAngles;
			if(m_usingMain)
			{
				ea.x -= 180f;
			}
			else
			{
				ea.x += 180f;
			}
			RenderWindow.transform.eulerAngles = ea;
		}
    }

    /// <summary>
    /// Called when the screen is touched.
    /// </summary>
    public void TouchDown()
    {
        m_isDragging = true;
		m_downPosition = Input.mousePosition;
    }

    /// <summary>
    /// Called when the screen is released.
    /// </summary>
    public void TouchUp()
    {
        m_isDragging = false;
    }

    /// <summary>
    /// Imports the video for playback
    /// </summary>
    public void ImportVideo()
    {
		BelmelorNative.Instance.OnVideoPicked += HandleBelmelorNativeVideoPathPicked;
		BelmelorNative.Instance.PickVideo();
    }

	/// <summary>
	/// Handles the BelmelorNative video path picked event. - Android only
	/// </summary>
	/// <param name="path">The picked video's path.</param>
	/// <param name="args">Empty event arguments.</param>
	private void HandleBelmelorNativeVideoPathPicked (object path, EventArgs args)
	{
		BelmelorNative.Instance.OnVideoPicked -= HandleBelmelorNativeVideoPathPicked;
		HandleOnVideoPathPicked (path.ToString ());
	}
}
