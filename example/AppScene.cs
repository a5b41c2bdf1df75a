using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The app's scene, built as the engine would load it.
/// </summary>
public class AppScene
{
	public Toolbar Toolbar;
	public RecorderWindow Recorder;
	public SettingsMenu Settings;
	public VideoHolder Video;
	public OLDTVScreen Tv;
	public Button RecordButton;
	public Button PlaybackButton;
	public Button LightButton;

	/// <summary>
	/// The main camera with the TV look, two lights, and the toolbar holding its skins and screens:
	/// the recorder window, shown first, then settings, main menu, IAP offer and playback menu.
	/// </summary>
	public static AppScene Build()
	{
		AppScene s = new AppScene();
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		s.Tv = camera.AddComponent<OLDTVScreen>();
		s.Tv.screenSaturation = .5f;
		s.Tv.noiseMagnetude = .1f;

		s.Toolbar = Make<Toolbar>("Toolbar", null);
		Transform bar = s.Toolbar.transform;
		s.Toolbar.RecTimer = Make<Text>("RecTimer", bar);
		s.Toolbar.RecTimer.gameObject.SetActive(false);
		s.LightButton = MakeButton("LightButton", bar);
		s.Toolbar.LightButton = s.LightButton.gameObject;
		Color[] skinColors = { Color.white, new Color(.3f, 1f, .3f), new Color(1f, .75f, .2f) };
		s.Toolbar.Skins = skinColors.Select((c, i) =>
		{
			Image skin = Make<Image>("Skin" + i, bar);
			skin.gameObject.AddComponent<Skinfo>().TextColor = c;
			skin.gameObject.SetActive(false);
			return skin;
		}).ToArray();

		RecorderWindow r = s.Recorder = Make<RecorderWindow>("RecorderWindow", bar);
		Transform rt = r.transform;
		r.gameObject.AddComponent<AudioSource>();
		r.MicSource = Make<AudioSource>("Mic", rt);
		r.RenderWindow = Make<RawImage>("CameraImage", rt);
		r.State = Make<Text>("State", rt);
		r.State.text = "REC";
		r.State.gameObject.SetActive(false);
		r.DateText = Make<Text>("DateText", rt);
		r.Watermark = Make<Text>("Watermark", rt);
		r.Watermark.text = "watermark";
		r.VideoController = Make<MediaPlayerCtrl>("VideoPlayer", rt);
		r.MainCameraLight = Make<Light>("Main Light", null);
		r.FrontCameraLight = Make<Light>("Front Light", null);
		r.MainCameraLight.intensity = r.FrontCameraLight.intensity = (r.MinLightLevel + r.MaxLightLevel) / 2;
		r.RecordButton = s.RecordButton = MakeButton("RecordButton", rt);
		r.PlaybackButton = s.PlaybackButton = MakeButton("PlaybackButton", rt);
		s.Toolbar.FirstState = r;

		SettingsMenu m = s.Toolbar.SettingsMenuPrefab = s.Settings = Make<SettingsMenu>("Settings", bar);
		foreach(var field in typeof(SettingsMenu).GetFields().Where(f => f.FieldType == typeof(Toggle)))
		{
			field.SetValue(m, Make<Toggle>(field.Name, m.transform));
		}
		m.Skins = MakeGroup("Skins", 3, m.transform);
		m.BrightnessToggles = MakeGroup("BrightnessToggles", 4, m.transform);
		m.BuyIapButton = MakeButton("BuyIapButton", m.transform).gameObject;

		s.Toolbar.MainMenuPrefab = Make<MainMenu>("MainMenu", bar);
		s.Toolbar.IAPPrefab = Make<UIState>("IAP", bar);
		s.Toolbar.PlaybackPrefab = Make<PlaybackMenu>("PlaybackMenu", bar);
		s.Video = Make<VideoHolder>("VideoItem", s.Toolbar.PlaybackPrefab.transform);
		s.Video.PreviewWindow = Make<RawImage>("Preview", s.Video.transform);
		foreach(UIState screen in new UIState[] { r, m, s.Toolbar.MainMenuPrefab, s.Toolbar.IAPPrefab, s.Toolbar.PlaybackPrefab })
		{
			screen.gameObject.SetActive(false);
		}
		return s;
	}

	private static T Make<T>(string name, Transform parent) where T : Component, new()
	{
		GameObject o = new GameObject(name);
		o.transform.parent = parent;
		return o.AddComponent<T>();
	}

	private static Toggle[] MakeGroup(string name, int count, Transform parent)
	{
		ToggleGroup group = Make<ToggleGroup>(name, parent);
		return Enumerable.Range(0, count).Select(i =>
		{
			Toggle t = Make<Toggle>(name + " " + i, group.transform);
			t.group = group;
			return t;
		}).ToArray();
	}

	private static Button MakeButton(string name, Transform parent)
	{
		Button b = Make<Button>(name, parent);
		b.image = b.gameObject.AddComponent<Image>();
		b.spriteState = new SpriteState { pressedSprite = new Sprite() };
		return b;
	}
}
