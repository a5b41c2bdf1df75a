/*
 * Runs the app's jobs end to end. Each test gets a new Host on a fresh temporary folder, set as
 * DEVICE_DIR. It drives the host with text input lines through Do and checks three things: the
 * console output, the scene's state and the files written under that folder. Parallel runs are
 * turned off because the tests share process-wide state: environment variables, Console.Out, and
 * static singletons such as LocalUser.Instance, FlashlightPlugin and WebCamTexture.devices. Start
 * may be called again during a test to restart the app on the same folder.
 */
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The app's jobs, run through the example's scene and input on a new phone folder.
/// </summary>
public class AppTests : IDisposable
{
	/// <summary>
	/// Captures every console line. Do clears it before each batch, so Do returns only that batch's
	/// output.
	/// </summary>
	private StringWriter m_out = new StringWriter();
	/// <summary>
	/// xUnit makes a new instance per test, so each test writes into its own folder, which Dispose
	/// removes.
	/// </summary>
	private string m_dir = Directory.CreateTempSubdirectory().FullName;
	private Host m_host;
	private AppScene m_s;

	public AppTests()
	{
		// Device.Root reads this variable on every call, so gallery, album, Movies and storage
		// folders all land inside m_dir.
		Environment.SetEnvironmentVariable("DEVICE_DIR", m_dir);
		// Environment variables are process-wide, so a camera image set by an earlier test's
		// UseCamera is cleared here.
		Environment.SetEnvironmentVariable("CAMERA_IMAGE", null);
		// LocalUser.Instance is static, so a master pack bought in an earlier test is taken away
		// again.
		LocalUser.Instance.HasMasterpack = false;
		// Output is redirected before Start, so anything printed while the scene is built is
		// captured, as the first test checks for "Exception".
		Console.SetOut(m_out);
		Start();
	}

	public void Dispose()
	{
		Directory.Delete(m_dir, true);
	}

	/// <summary>
	/// Makes a new Host on the same m_dir, so files and saved settings written by the previous host
	/// are still there.
	/// </summary>
	private void Start()
	{
		m_host = new Host();
		m_s = m_host.Scene;
	}

	/// <summary>
	/// Runs each line through the host in order and returns their joined output, e.g. Do("tap
	/// ToggleRecording", "wait 3", "screen").
	/// </summary>
	private string Do(params string[] lines)
	{
		m_out.GetStringBuilder().Clear();
		foreach(string line in lines)
		{
			m_host.Run(line);
		}
		return m_out.ToString();
	}

	private string[] Movies()
	{
		string folder = Path.Combine(m_dir, "Movies", "RetroVHS");
		// A missing folder means nothing was saved; an empty array is returned so Assert.Empty and
		// Assert.Single still work.
		return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
	}

	/// <summary>
	/// A two-second mp4: its ftyp box, and the moov box's movie header.
	/// </summary>
	private string Clip()
	{
		// Always the same path, which the deletion test checks.
		string path = Path.Combine(m_dir, "clip.mp4");
		byte[] data = new byte[136];
		Convert.FromHexString("000000146674797069736F6D0000000000000000000000746D6F6F760000006C6D766864000000000000000000000000000003E8000007D0").CopyTo(data, 0);
		File.WriteAllBytes(path, data);
		return path;
	}

	/// <summary>
	/// A solid 4 by 3 RGB picture (12 pixels of 3 bytes). Every call overwrites the same image.png.
	/// </summary>
	private string Png(byte r, byte g, byte b)
	{
		string path = Path.Combine(m_dir, "image.png");
		using(FileStream file = File.Create(path))
		{
			new ImageWriter().WritePng(Enumerable.Repeat(new[] { r, g, b }, 12).SelectMany(p => p).ToArray(), 4, 3, StbImageWriteSharp.ColorComponents.RedGreenBlue, file);
		}
		return path;
	}

	private void UseCamera(byte r, byte g, byte b)
	{
		// The app is restarted after the variable is set, so the new scene is built with this
		// camera image.
		Environment.SetEnvironmentVariable("CAMERA_IMAGE", Png(r, g, b));
		Start();
	}

	private WebCamTexture Cam()
	{
		// The cast fails if the render window shows anything other than the webcam texture.
		return (WebCamTexture)m_s.Recorder.RenderWindow.texture;
	}

	[Fact]
	public void StartShowsTheBackCameraWithTheSceneLook()
	{
		Assert.Same(m_s.Recorder, m_s.Toolbar.CurrentState);
		Assert.True(Cam().isPlaying);
		Assert.Equal("Back Camera", Cam().deviceName);
		Assert.Equal(.5f, m_s.Tv.screenSaturation);
		Assert.True(m_s.Recorder.Watermark.gameObject.activeSelf);
		Assert.DoesNotContain("Exception", m_out.ToString());
		// Any line the host does not know is echoed back as "Unknown input: " followed by the
		// line.
		Assert.Equal("Unknown input: fly away\n", Do("fly away"));
	}

	[Fact]
	public void RecordingSavesTheMovieAndCountsIt()
	{
		int count = CloudUser.InstanceSDK.Anonymous.RecordedVids;
		Assert.Contains("RecTimer: \"REC 00:03\" (1 0 0)", Do("tap ToggleRecording", "wait 3", "screen"));
		Assert.False(m_s.PlaybackButton.interactable);
		Assert.True(m_s.Recorder.MicSource.isPlaying);
		// Everyplay.StopRecording prints "recorded" only while a session is running (s_start >=
		// 0), so this proves the first tap started one.
		Assert.Contains("Everyplay: recorded", Do("tap ToggleRecording", "wait 0.5"));
		Assert.Single(Movies());
		Assert.True(m_s.PlaybackButton.interactable);
		Assert.Equal(count + 1, CloudUser.InstanceSDK.Anonymous.RecordedVids);
		Assert.True(CloudUser.InstanceSDK.Anonymous.Dirty);
		Assert.Same(m_s.Toolbar.IAPPrefab, m_s.Toolbar.CurrentState);
		// After the offer is closed, the second tap pair starts no new Everyplay session and
		// leaves the mic stopped, so the movie count stays at one.
		Assert.DoesNotContain("Everyplay: recording", Do("tap PopFromStack", "tap ToggleRecording", "tap ToggleRecording", "wait 0.5"));
		Assert.False(m_s.Recorder.MicSource.isPlaying);
		Assert.Single(Movies());
	}

	[Fact]
	public void TheMoviesFolderMessageComesOnlyAfterTheFirstRecording()
	{
		// PopFromStack closes the offer shown after the first recording, and the message appears
		// in that batch.
		Assert.Contains("Radical!", Do("tap ToggleRecording", "wait 1", "tap ToggleRecording", "wait 1", "tap PopFromStack"));
		Assert.DoesNotContain("Radical!", Do("tap ToggleRecording", "wait 1", "tap ToggleRecording", "wait 1"));
	}

	[Fact]
	public void CoveringTheWindowStopsTheRecording()
	{
		// Opening settings covers the recorder window; the wait lets the stop finish and write the
		// movie.
		Do("tap ToggleRecording", "wait 1", "tap PushSettingsMenu", "wait 0.5");
		Assert.Single(Movies());
	}

	[Fact]
	public void PlaybackPlaysAndSharesTheLastRecording()
	{
		Assert.Equal(string.Empty, Do("tap PushPlaybackMenu", "wait 0.2"));
		// Even with an empty sessions folder, opening playback prints nothing, not even the share
		// sheet line.
		Directory.CreateDirectory(Path.Combine(m_dir, "cache", "sessions"));
		Assert.Equal(string.Empty, Do("tap PushPlaybackMenu", "wait 0.2"));
		Do("tap ToggleRecording", "wait 1", "tap ToggleRecording", "wait 1");
		// Everyplay.StartRecording deletes the whole sessions folder first, so exactly one mp4 is
		// left.
		string movie = Directory.GetFiles(Path.Combine(m_dir, "cache", "sessions"), "*.mp4", SearchOption.AllDirectories).Single();
		Assert.Equal("Movie player: playing " + movie + "\nShare sheet: " + movie + "\n", Do("tap PushPlaybackMenu", "wait 0.2"));
	}

	[Fact]
	public void ImportingRecordsTheVideoThroughTheLook()
	{
		// "pick" sets BelmelorNative.NextPick, which ImportVideo's picker then hands on.
		Do("pick " + Clip(), "tap ImportVideo", "wait 0.5");
		Assert.False(m_s.Recorder.RenderWindow.enabled);
		Assert.False(m_s.RecordButton.interactable);
		Assert.Equal(1.6f, m_s.Recorder.MainCameraLight.intensity);
		// The clip lasts two seconds, so 2.5 more seconds lets the player reach its end and finish
		// the import.
		Do("wait 2.5");
		Assert.Single(Movies());
		Assert.True(m_s.Recorder.RenderWindow.enabled);
		Assert.True(m_s.RecordButton.interactable);
	}

	[Fact]
	public void ImportingAVideoNotOnThePhoneShowsAMessage()
	{
		// "pick" with no path gives an empty pick, a video that is not on the phone.
		Assert.Contains("Bummer!", Do("pick", "tap ImportVideo", "wait 0.5"));
		Assert.Empty(Movies());
	}

	[Fact]
	public void APictureHoldsTheCameraColour()
	{
		UseCamera(200, 40, 40);
		Do("tap TakePic", "wait 0.2");
		byte[] png = File.ReadAllBytes(Directory.GetFiles(Path.Combine(m_dir, "gallery")).Single());
		// The camera picture is one colour, so the row flip in SaveImageToGallery does not matter.
		// Alpha is 255 because the source had none.
		Assert.Equal(new byte[] { 200, 40, 40, 255 }, ImageResult.FromMemory(png, StbImageSharp.ColorComponents.RedGreenBlueAlpha).Data.Take(4));
	}

	[Fact]
	public void FlipSwitchesCamerasWhenThereAreTwo()
	{
		Do("tap FlipCam", "wait 0.2");
		Assert.Equal("Front Camera", Cam().deviceName);
		WebCamDevice[] both = WebCamTexture.devices;
		// WebCamTexture.devices is static; the finally block puts both devices back for later
		// tests.
		WebCamTexture.devices = both.Take(1).ToArray();
		try
		{
			Start();
			Do("tap FlipCam", "wait 0.2");
			Assert.Equal("Back Camera", Cam().deviceName);
		}
		finally
		{
			WebCamTexture.devices = both;
		}
	}

	[Fact]
	public void TheFlashlightTogglesAndBringsBackTheBackCamera()
	{
		Do("tap FlipCam", "tap ToggleLight", "wait 0.2");
		Assert.True(FlashlightPlugin.GetInstance().IsOn);
		Assert.NotNull(m_s.LightButton.image.overrideSprite);
		Assert.Equal("Back Camera", Cam().deviceName);
		Do("tap ToggleLight", "wait 0.2");
		Assert.False(FlashlightPlugin.GetInstance().IsOn);
		Assert.Null(m_s.LightButton.image.overrideSprite);
	}

	[Fact]
	public void ZoomWorksOnlyWhileHeldAndWithinBounds()
	{
		// A tap alone leaves the view at full width; zoom acts only while the button is held.
		Do("tap ZoomIn");
		Assert.Equal(1f, m_s.Recorder.RenderWindow.uvRect.width);
		Do("hold ZoomIn 1");
		Rect uv = m_s.Recorder.RenderWindow.uvRect;
		Assert.InRange(uv.width, .8f, .9f);
		// The zoomed view stays centred: x equals (1 - width) / 2.
		Assert.Equal((1 - uv.width) / 2, uv.x, 4);
		Do("hold ZoomOut 2");
		Assert.InRange(m_s.Recorder.RenderWindow.uvRect.width, .99f, .999f);
	}

	[Fact]
	public void DraggingUpRaisesTheNoiseWhileHeld()
	{
		// The touch moves 100 pixels up for half a second. After release the noise must stay where
		// it ended.
		Do("press 100 100", "move 100 200", "wait 0.5", "release", "wait 0.1");
		float noise = m_s.Tv.noiseMagnetude;
		Assert.InRange(noise, .3f, .5f);
		Do("wait 0.5");
		Assert.Equal(noise, m_s.Tv.noiseMagnetude);
	}

	[Fact]
	public void LightingFollowsTheCameraUnlessABrightnessIsSet()
	{
		UseCamera(0, 0, 0);
		Do("wait 1");
		// A black camera picture gives the main light an intensity of 0.8.
		Assert.Equal(.8f, m_s.Recorder.MainCameraLight.intensity, 3);
		LocalUser.Instance.Brightness = 1;
		Do("wait 1.1");
		// With brightness 1 both lights get .3 + .5 / 3, about 0.467, whatever the camera shows.
		Assert.Equal(.3f + .5f / 3, m_s.Recorder.MainCameraLight.intensity, 3);
		Assert.Equal(.3f + .5f / 3, m_s.Recorder.FrontCameraLight.intensity, 3);
	}

	[Fact]
	public void TheDateStampShowsWhenSet()
	{
		LocalUser.Instance.ShowDateInMovie = true;
		Do("wait 0.1");
		Assert.EndsWith(DateTime.Today.ToString("MMM. dd yyyy").ToUpper(), m_s.Recorder.DateText.text);
		LocalUser.Instance.ShowDateInMovie = false;
		Do("wait 0.1");
		Assert.False(m_s.Recorder.DateText.gameObject.activeSelf);
	}

	[Fact]
	public void SavedSettingsApplyAndSurviveARestart()
	{
		// Chooses black and white, skin 2 and the camera flip, then saves; Save returns to the
		// recorder.
		Do("tap PushSettingsMenu", "toggle BlackAndWhiteOn on", "toggle Skins 2 on", "toggle FlipCamera on", "tap Save", "wait 0.2");
		Assert.Same(m_s.Recorder, m_s.Toolbar.CurrentState);
		Assert.Equal(1f, m_s.Tv.screenSaturation);
		Assert.True(m_s.Toolbar.Skins[2].gameObject.activeSelf);
		Assert.False(m_s.Toolbar.Skins[0].gameObject.activeSelf);
		Assert.Equal(new Color(1f, .75f, .2f), m_s.Recorder.Watermark.color);
		Assert.Equal(0f, m_s.Recorder.RenderWindow.transform.eulerAngles.x);
		// The restart reloads the saved choices into the settings toggles and the toolbar skin.
		Start();
		Do("tap PushSettingsMenu");
		Assert.True(m_s.Settings.BlackAndWhiteOn.isOn);
		Assert.True(m_s.Settings.Skins[2].isOn);
		Assert.False(m_s.Settings.Skins[0].isOn);
		Assert.True(m_s.Toolbar.Skins[2].gameObject.activeSelf);
	}

	[Fact]
	public void TheWatermarkOfferComesOnceAndOnlyTheMasterPackHidesIt()
	{
		// The first time, turning the watermark toggle on opens the purchase offer; the second
		// time it does not.
		Do("tap PushSettingsMenu", "toggle ShowWatermarkToggle on");
		Assert.Same(m_s.Toolbar.IAPPrefab, m_s.Toolbar.CurrentState);
		Do("tap PopFromStack", "toggle ShowWatermarkToggle on");
		Assert.Same(m_s.Settings, m_s.Toolbar.CurrentState);
		Do("tap Save");
		Assert.True(m_s.Recorder.Watermark.gameObject.activeSelf);
		LocalUser.Instance.HasMasterpack = true;
		Do("tap PushSettingsMenu", "toggle ShowWatermarkToggle on");
		Assert.False(m_s.Settings.BuyIapButton.activeSelf);
		Do("tap Save");
		Assert.False(m_s.Recorder.Watermark.gameObject.activeSelf);
	}

	[Fact]
	public void MenusOpenOnTopAndBackReturns()
	{
		Do("tap PushMainMenu");
		Assert.IsType<MainMenu>(m_s.Toolbar.CurrentState);
		Do("tap PopFromStack", "tap PushSettingsMenu", "tap PopFromStack");
		Assert.Same(m_s.Recorder, m_s.Toolbar.CurrentState);
		Assert.False(m_s.Toolbar.MainMenuPrefab.gameObject.activeSelf);
		// IOSDateTimePicker.Instance makes a picker if none exists, so this holds whether or not a
		// menu made one.
		Assert.False(IOSDateTimePicker.Instance.enabled);
	}

	[Fact]
	public void AdsSkipTheFirstLaunchAndComeOnceAnInterval()
	{
		Assert.Same(m_s.Recorder, m_s.Toolbar.CurrentState);
		string shown = Do("focus", "wait 0.5");
		// The first focus may show either an ad or the purchase offer, so both are accepted.
		Assert.True(shown.Contains("Ad: interstitial shown") || m_s.Toolbar.CurrentState == m_s.Toolbar.IAPPrefab);
		UIState top = m_s.Toolbar.CurrentState;
		Assert.DoesNotContain("Ad:", Do("focus", "wait 0.5"));
		// LastAd is moved back so the interval has passed; only the master pack keeps the ad away,
		// and the top state is unchanged.
		SaveSystem.SetDate("LastAd", DateTime.MinValue);
		LocalUser.Instance.HasMasterpack = true;
		Assert.DoesNotContain("Ad:", Do("focus", "wait 0.5"));
		Assert.Same(top, m_s.Toolbar.CurrentState);
	}

	private void ShowVideo(string movie)
	{
		// "video" shows the video item for the movie, with a 4 by 3 picture as its thumbnail.
		Do("video " + movie + " " + Png(9, 9, 9));
	}

	[Fact]
	public void TheVideoItemShowsItsThumbnailPlaysAndShares()
	{
		string movie = Clip();
		ShowVideo(movie);
		Assert.Equal(4, m_s.Video.PreviewWindow.texture.width);
		Assert.Equal("Movie player: playing " + movie + "\n", Do("tap Play"));
		Assert.StartsWith("Share sheet:", Do("tap Share"));
	}

	[Fact]
	public void DeletingTheVideoRemovesItsFilesAndItem()
	{
		ShowVideo(Clip());
		Do("tap DeleteVideo");
		Assert.False(File.Exists(Path.Combine(m_dir, "clip.mp4")) || File.Exists(Path.Combine(m_dir, "image.png")));
		Assert.DoesNotContain(m_s.Video.gameObject, Engine.Objects);
	}

	[Fact]
	public void SavingToTheCameraRollNoticesOnce()
	{
		ShowVideo(Clip());
		Assert.Contains("Message box: Saving", Do("tap SaveToCamera"));
		// The second save shows no message but still copies, since SaveVideoToAlbum overwrites the
		// album file.
		Assert.DoesNotContain("Message box", Do("tap SaveToCamera"));
		Assert.True(File.Exists(Path.Combine(m_dir, "album", "clip.mp4")));
	}

	[Fact]
	public void TheDialogCallbackRunsOnYesOnly()
	{
		int calls = 0;
		m_s.Toolbar.ShowOSDialog("Delete", "Sure?", () => calls++);
		// Answer clears AndroidDialog.Current before raising ActionComplete, so each dialog is
		// answered once; only YES runs the callback.
		AndroidDialog.Current.Answer(AndroidDialogResult.NO);
		m_s.Toolbar.ShowOSDialog("Delete", "Sure?", () => calls++);
		AndroidDialog.Current.Answer(AndroidDialogResult.YES);
		Assert.Equal(1, calls);
	}
}
