// Stand-ins for the phone and its native plug-ins: storage (the DEVICE_DIR folder), flashlight,
// Android storage paths, gallery, message box and dialog, iOS camera picker, photo album and date
// picker, the app's native bridge, and the ad service. Each prints what the phone would show.
using System;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using UnityEngine;

/// <summary>
/// The phone: its storage is the DEVICE_DIR folder (default "device" in the current folder).
/// </summary>
internal static class Device
{
	internal static string Root { get { return Path.GetFullPath(Environment.GetEnvironmentVariable("DEVICE_DIR") ?? "device"); } }

	internal static string Folder(string name)
	{
		return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
	}

	/// <summary>
	/// The app starts anew: flashlight off, no pick waiting, no dialog, no recording.
	/// </summary>
	internal static void Reset()
	{
		FlashlightPlugin.s_instance = new FlashlightPlugin();
		BelmelorNative.Instance = new BelmelorNative();
		IOSDateTimePicker.s_instance = null;
		AndroidDialog.Current = null;
		Everyplay.s_start = -1;
	}
}

public class FlashlightPlugin
{
	internal static FlashlightPlugin s_instance = new FlashlightPlugin();

	public static FlashlightPlugin GetInstance()
	{
		return s_instance;
	}

	public bool IsOn { get; private set; }

	public void SetFlashlightOn()
	{
		IsOn = true;
		Console.WriteLine("Flashlight: on");
	}

	public void SetFlashlightOff()
	{
		IsOn = false;
		Console.WriteLine("Flashlight: off");
	}
}

/// <summary>
/// Android's storage paths, answered at once with folders under DEVICE_DIR.
/// </summary>
public class AndroidNativeUtility
{
	public static event Action<string> InternalStoragePathLoaded;
	public static event Action<string> ExternalStoragePathLoaded;

	public static AndroidNativeUtility Instance { get; } = new AndroidNativeUtility();

	public void GetInternalStoragePath()
	{
		InternalStoragePathLoaded?.Invoke(Device.Folder("internal"));
	}

	public void GetExternalStoragePath()
	{
		ExternalStoragePathLoaded?.Invoke(Device.Folder("external"));
	}
}

/// <summary>
/// Android's picture gallery, the "gallery" folder under DEVICE_DIR.
/// </summary>
public class AndroidCamera
{
	public static AndroidCamera Instance { get; } = new AndroidCamera();

	/// <summary>
	/// Writes the texture as a PNG, top row first.
	/// </summary>
	public void SaveImageToGallery(Texture2D texture, string name)
	{
		int w = texture.width;
		byte[] rgba = Enumerable.Range(0, texture.m_pixels.Length).SelectMany(i =>
		{
			Color c = texture.m_pixels[(texture.height - 1 - i / w) * w + i % w];
			return new[] { c.r, c.g, c.b, c.a }.Select(v => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255));
		}).ToArray();
		string path = Path.Combine(Device.Folder("gallery"), name + DateTime.Now.ToFileTimeUtc() + ".png");
		using(FileStream file = File.Create(path))
		{
			new ImageWriter().WritePng(rgba, w, texture.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
		}
		Console.WriteLine("Gallery: saved " + path);
	}
}

public class AndroidMessage
{
	public static void Create(string title, string message)
	{
		Console.WriteLine("Message box: " + title + " " + message.Replace("\r\n", " "));
	}
}

public enum AndroidDialogResult
{
	YES,
	NO
}

/// <summary>
/// A yes/no dialog; the user's answer raises ActionComplete.
/// </summary>
public class AndroidDialog
{
	/// <summary>
	/// The dialog on screen, for the host or a test to answer.
	/// </summary>
	public static AndroidDialog Current { get; internal set; }

	public event Action<AndroidDialogResult> ActionComplete;

	public static AndroidDialog Create(string title, string message)
	{
		Console.WriteLine("Dialog: " + title + " " + message + " [yes/no]");
		return Current = new AndroidDialog();
	}

	public void Answer(AndroidDialogResult result)
	{
		Current = null;
		ActionComplete?.Invoke(result);
	}
}

public class IOSCamera
{
	public static event Action<string> OnVideoPathPicked;
}

public class ISN_Singleton<T> where T : new()
{
	public static T Instance { get; } = new T();
}

/// <summary>
/// iOS's photo album, the "album" folder under DEVICE_DIR.
/// </summary>
public class IOSVideoManager : ISN_Singleton<IOSVideoManager>
{
	public void SaveVideoToAlbum(string path)
	{
		string copy = Path.Combine(Device.Folder("album"), Path.GetFileName(path));
		File.Copy(path, copy, true);
		Console.WriteLine("Album: saved " + copy);
	}
}

/// <summary>
/// iOS's date picker, made on first use.
/// </summary>
public class IOSDateTimePicker : MonoBehaviour
{
	internal static IOSDateTimePicker s_instance;

	public static IOSDateTimePicker Instance
	{
		get { return s_instance ?? (s_instance = new GameObject("IOSDateTimePicker").AddComponent<IOSDateTimePicker>()); }
	}
}

/// <summary>
/// The app's native bridge: the movies folder under DEVICE_DIR, the phone's audio, the media
/// library, and the gallery's video picker.
/// </summary>
public class BelmelorNative
{
	public static BelmelorNative Instance { get; internal set; } = new BelmelorNative();

	public event EventHandler OnVideoPicked;

	/// <summary>
	/// The path of the video that the user picks next ("" for one that is not on the phone), set by the host.
	/// </summary>
	public string NextPick;

	public string MoviesFolder { get { return Device.Folder("Movies"); } }

	public void MuteAudio()
	{
		Console.WriteLine("Audio: other apps muted");
	}

	public void ResumeAudio()
	{
		Console.WriteLine("Audio: other apps resumed");
	}

	public void AndroidRegisterMediaFile(string path)
	{
		Console.WriteLine("Media library: added " + path);
	}

	/// <summary>
	/// Opens the gallery's video picker; the pick is handed on as the sender of OnVideoPicked.
	/// </summary>
	public void PickVideo()
	{
		string path = NextPick;
		NextPick = null;
		Console.WriteLine("Video picker: " + (path ?? "closed"));
		if(path != null)
		{
			OnVideoPicked?.Invoke(path, EventArgs.Empty);
		}
	}
}

public class BelmelorAdManager
{
	public static BelmelorAdManager Instance { get; } = new BelmelorAdManager();

	public void ShowInterstitial()
	{
		Console.WriteLine("Ad: interstitial shown");
	}
}
