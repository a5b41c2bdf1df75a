using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: builds the scene, runs its frames, and hands the user's input to the
/// handlers, one line at a time.
/// </summary>
public class Host
{
	public AppScene Scene;

	private Dictionary<string, Action> m_taps;
	private Dictionary<string, Button> m_buttons;

	/// <summary>
	/// Starts the app in a new scene and runs its first second.
	/// </summary>
	public Host()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.Reset();
		Scene = AppScene.Build();
		RecorderWindow r = Scene.Recorder;
		Toolbar t = Scene.Toolbar;
		VideoHolder v = Scene.Video;
		m_taps = new Dictionary<string, Action>
		{
			{ "ToggleRecording", () => r.ToggleRecording(Scene.RecordButton) },
			{ "TakePic", r.TakePic },
			{ "FlipCam", r.FlipCam },
			{ "ToggleLight", () => r.ToggleLight(Scene.LightButton) },
			{ "ZoomIn", r.ZoomIn },
			{ "ZoomOut", r.ZoomOut },
			{ "ImportVideo", t.ImportVideo },
			{ "PushSettingsMenu", t.PushSettingsMenu },
			{ "PushMainMenu", t.PushMainMenu },
			{ "PushIAPMenu", t.PushIAPMenu },
			{ "PushPlaybackMenu", t.PushPlaybackMenu },
			{ "Save", Scene.Settings.Save },
			{ "PurchaseIap", Scene.Settings.PurchaseIap },
			{ "PopFromStack", () =>
				{
					if(t.CurrentState != r)
					{
						t.CurrentState.PopFromStack();
					}
				}
			},
			{ "Play", v.Play },
			{ "Share", v.Share },
			{ "DeleteVideo", v.DeleteVideo },
			{ "SaveToCamera", v.SaveToCamera }
		};
		m_buttons = new Dictionary<string, Button>
		{
			{ "ToggleRecording", Scene.RecordButton },
			{ "PushPlaybackMenu", Scene.PlaybackButton },
			{ "ToggleLight", Scene.LightButton }
		};
		Engine.Run(1f);
	}

	public static void Main()
	{
		Host host = new Host();
		string line;
		while((line = Console.ReadLine()) != null)
		{
			host.Run(line);
		}
	}

	/// <summary>
	/// Carries out one line of input.
	/// </summary>
	public void Run(string line)
	{
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string rest = w.Length > 1 ? line.Trim().Substring(w[0].Length).Trim() : string.Empty;
		try
		{
			switch(w.FirstOrDefault())
			{
				case null:
					break;
				case "wait":
					Engine.Run(float.Parse(w[1]));
					break;
				case "tap":
					Tap(w[1]);
					break;
				case "hold":
					Input.Press(new Vector3(Screen.width - 20, 20, 0));
					Tap(w[1]);
					Engine.Run(float.Parse(w[2]));
					Input.Release();
					Engine.Frame();
					break;
				case "toggle":
					Toggle(w[1], w.Length > 3 ? int.Parse(w[2]) : 0, w.Last() == "on");
					break;
				case "press":
					Input.Press(new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0));
					Scene.Recorder.TouchDown();
					break;
				case "move":
					Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0);
					break;
				case "release":
					Input.Release();
					Scene.Recorder.TouchUp();
					break;
				case "pick":
					BelmelorNative.Instance.NextPick = rest == string.Empty ? string.Empty : Path.GetFullPath(rest);
					break;
				case "video":
					if(Scene.Toolbar.CurrentState != Scene.Toolbar.PlaybackPrefab)
					{
						Scene.Toolbar.Push(Scene.Toolbar.PlaybackPrefab);
					}
					Scene.Video.SetVideo(Path.GetFullPath(w[1]), Path.GetFullPath(w[2]));
					Engine.Frame();
					break;
				case "focus":
					Engine.Focus();
					Engine.Frame();
					break;
				case "screen":
					PrintScreen();
					break;
				default:
					Console.WriteLine("Unknown input: " + line);
					break;
			}
		}
		catch(Exception e)
		{
			Console.WriteLine("Can't do " + line + ": " + e.Message);
		}
	}

	/// <summary>
	/// Taps the button whose handler is named, unless it is locked or not on screen, and lets a frame pass.
	/// </summary>
	private void Tap(string name)
	{
		Action handler = m_taps[name];
		Button button;
		Component owner = handler.Target as Component;
		if(m_buttons.TryGetValue(name, out button) && !button.interactable || owner != null && !owner.gameObject.activeInHierarchy)
		{
			Console.WriteLine(name + " can't be tapped now");
			return;
		}
		handler();
		Engine.Frame();
	}

	/// <summary>
	/// Sets a settings toggle; the watermark toggle tells HideWatermark, as its change event does.
	/// </summary>
	private void Toggle(string field, int index, bool on)
	{
		object value = typeof(SettingsMenu).GetField(field).GetValue(Scene.Settings);
		Toggle toggle = value as Toggle ?? ((Toggle[])value)[index];
		toggle.isOn = on;
		if(field == "ShowWatermarkToggle")
		{
			Scene.Settings.HideWatermark(toggle);
		}
		Engine.Frame();
	}

	/// <summary>
	/// Prints the top screen, and each active object with what it shows.
	/// </summary>
	private void PrintScreen()
	{
		Console.WriteLine("Screen: " + Scene.Toolbar.CurrentState?.gameObject.name);
		foreach(GameObject o in Engine.Objects.Where(o => o.activeInHierarchy))
		{
			List<string> parts = new List<string>();
			Text text = o.GetComponent<Text>();
			if(text != null)
			{
				parts.Add("\"" + text.text.Replace("\r\n", " ") + "\" " + ColorName(text.color));
			}
			RawImage image = o.GetComponent<RawImage>();
			if(image != null && image.enabled)
			{
				WebCamTexture cam = image.texture as WebCamTexture;
				parts.Add(cam != null ? cam.deviceName + (cam.isPlaying ? " playing" : " stopped") : image.texture == null ? "no picture" : "picture " + image.texture.width + "x" + image.texture.height);
				Rect uv = image.uvRect;
				parts.Add(string.Format("uv {0:0.###} {1:0.###} {2:0.###} {3:0.###}, turned {4}", uv.x, uv.y, uv.width, uv.height, image.transform.eulerAngles.x));
			}
			Selectable control = o.GetComponent<Selectable>();
			if(control != null)
			{
				parts.Add(control is Toggle ? (((Toggle)control).isOn ? "on" : "off") : control.interactable ? "ready" : "locked");
				parts.Add(control.image != null && control.image.overrideSprite != null ? "pressed" : null);
			}
			Light light = o.GetComponent<Light>();
			parts.Add(light != null ? "light " + light.intensity.ToString("0.##") : null);
			OLDTVScreen tv = o.GetComponent<OLDTVScreen>();
			parts.Add(tv != null ? "saturation " + tv.screenSaturation.ToString("0.##") + ", noise " + tv.noiseMagnetude.ToString("0.###") : null);
			AudioSource sound = o.GetComponent<AudioSource>();
			parts.Add(sound != null && sound.isPlaying ? "sound playing" : null);
			IOSDateTimePicker picker = o.GetComponent<IOSDateTimePicker>();
			parts.Add(picker != null ? "date picker " + (picker.enabled ? "on" : "off") : null);
			parts.RemoveAll(p => p == null);
			Console.WriteLine("  " + o.name + (parts.Count > 0 ? ": " + string.Join(", ", parts) : string.Empty));
		}
	}

	private static string ColorName(Color c)
	{
		return string.Format("({0:0.##} {1:0.##} {2:0.##})", c.r, c.g, c.b);
	}
}
