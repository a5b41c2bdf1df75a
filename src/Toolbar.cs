/*
 * Manages the app's screen stack: it pushes the settings, main, purchase and playback screens,
 * shows the image for the selected skin, and wraps Android message boxes and yes/no dialogs. Other
 * scripts reach it through the static Instance. Playback looks in the temporary cache sessions
 * folder for a recorded mp4, plays it full screen, then opens the Everyplay sharing modal.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;

public class Toolbar : UIManager
{
	public delegate void DialogConfirmedCallback();

    private DialogConfirmedCallback m_dialogCB;

	public const string _VERSION = "1.0";

	public static Toolbar Instance { get; private set; }

	public SettingsMenu SettingsMenuPrefab;
	public MainMenu MainMenuPrefab;
	public UIState IAPPrefab;
	public PlaybackMenu PlaybackPrefab;

	public Text RecTimer;

	public GameObject LightButton;

	public Image[] Skins;

	private void Awake()
	{
		// Set in Awake, which runs before any Start, so other scripts can use Instance from their
		// own Start.
		Instance = this;
	}

    protected override void Start()
    {
		base.Start();
        UpdateSkin();

        LightButton.SetActive(false);
    }

    public void UpdateSkin()
    {
		// Only the image whose index equals SelectedSkin stays active. If the index is out of
		// range, every skin image is hidden.
		for(int i = 0; i < Skins.Length; ++i)
		{
			Skins[i].gameObject.SetActive(i == LocalUser.Instance.SelectedSkin);
		}
    }

    public void PushSettingsMenu()
    {
		Push(SettingsMenuPrefab);
    }

    public void PushMainMenu()
    {
		Push(MainMenuPrefab);
    }

    public void PushIAPMenu()
    {
		Push(IAPPrefab);
    }

    public void PushPlaybackMenu()
    {
        StartCoroutine(PlayThenShare());
    }

    /// <summary>
    /// Import a video
    /// </summary>
    public void ImportVideo()
    {
		RecorderWindow.Instance.ImportVideo();
    }

	private IEnumerator PlayThenShare()
	{
		// Unlike the copy in RecorderWindow, this stops if no sessions folder or video exists instead
		// of waiting.
		string path = Path.Combine(Application.temporaryCachePath, "sessions");
		if(!Directory.Exists(path))
		{
			yield break;
		}
		string[] folders = Directory.GetDirectories(path);
		// Only the first session folder and the first mp4 in it are used.
		if(folders.Length > 0)
		{
			path = folders[0];
		}
		
		//Find the video file
		string file = string.Empty;
		string[] files = Directory.GetFiles(path, "*.mp4");
		if(files.Length > 0)
		{
			file = files[0];
		}
		if(file == string.Empty)
		{
			yield break;
		}

		Handheld.PlayFullScreenMovie("file://" + file, Color.blue);

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// The sharing modal opens two frames after playback is requested.
		Everyplay.ShowSharingModal();
	}

	public static void ShowOSMessage(string title, string message)
	{
		AndroidMessage.Create(title, message);
	}

	public void ShowOSDialog(string title, string message, DialogConfirmedCallback cb)
	{
		// Only one callback is kept, so a second dialog opened before the first is answered
		// replaces it.
		m_dialogCB = cb;
		AndroidDialog.Create(title, message).ActionComplete += HandleDialogComplete;
	}

	/// <summary>
	/// Runs the stored callback when the user answers yes.
	/// </summary>
	private void HandleDialogComplete(AndroidDialogResult result)
	{
		// Only a YES answer runs the callback; any other result does nothing.
		if(result == AndroidDialogResult.YES)
		{
			m_dialogCB();
		}
	}
}
