// Stand-ins for the engine's plug-ins: the screen-recording and sharing service (Everyplay), the
// video player component (MediaPlayerCtrl), the TV look image effect (OLDTVScreen) and the cached
// server config (Parse.ParseConfig), with the minimal mp4 file that the recorder writes and the
// player reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The screen recorder: a session is a folder under the cache's "sessions" folder, where
/// StopRecording writes the session's movie, as long as the game time recorded.
/// </summary>
public static class Everyplay
{
	private static string s_movie;
	internal static float s_start = -1;

	public static event Action<bool> ReadyForRecording;

	public static void Initialize()
	{
	}

	public static void SetDisableSingleCoreDevices(bool disable)
	{
	}

	public static bool IsRecordingSupported()
	{
		return true;
	}

	public static void StartRecording()
	{
		string sessions = Path.Combine(Application.temporaryCachePath, "sessions");
		if(Directory.Exists(sessions))
		{
			Directory.Delete(sessions, true);
		}
		string session = Directory.CreateDirectory(Path.Combine(sessions, DateTime.Now.Ticks.ToString())).FullName;
		s_movie = Path.Combine(session, "screen.mp4");
		s_start = Time.time;
		Console.WriteLine("Everyplay: recording");
	}

	public static void StopRecording()
	{
		if(s_start >= 0)
		{
			Mp4.Write(s_movie, Time.time - s_start);
			s_start = -1;
			Console.WriteLine("Everyplay: recorded " + s_movie);
		}
	}

	public static void FaceCamStopSession()
	{
	}

	public static void SetMetadata(string key, object value)
	{
	}

	public static void ShowSharingModal()
	{
		string sessions = Path.Combine(Application.temporaryCachePath, "sessions");
		string movie = Directory.Exists(sessions) ? Directory.GetFiles(sessions, "*.mp4", SearchOption.AllDirectories).FirstOrDefault() : null;
		Console.WriteLine("Share sheet: " + (movie ?? "nothing recorded to share"));
	}
}

/// <summary>
/// The smallest mp4 file: an ftyp box, and a moov box holding the movie header (mvhd) with the duration.
/// </summary>
internal static class Mp4
{
	internal static void Write(string path, float seconds)
	{
		byte[] data = new byte[136];
		Box(data, 0, 20, "ftyp");
		Encoding.ASCII.GetBytes("isom").CopyTo(data, 8);
		Box(data, 20, 116, "moov");
		Box(data, 28, 108, "mvhd");
		Put(data, 48, 1000);
		Put(data, 52, (uint)Math.Round(seconds * 1000));
		Put(data, 56, 0x10000);
		Put(data, 132, 1);
		File.WriteAllBytes(path, data);
	}

	/// <summary>
	/// The movie's length in seconds, from its mvhd box.
	/// </summary>
	internal static float Duration(string path)
	{
		byte[] data = File.ReadAllBytes(path);
		int moov = Find(data, 0, data.Length, "moov");
		int mvhd = Find(data, moov + 8, moov + (int)Get(data, moov), "mvhd");
		bool wide = data[mvhd + 8] == 1;
		double duration = wide ? Get(data, mvhd + 32) * 4294967296.0 + Get(data, mvhd + 36) : Get(data, mvhd + 24);
		return (float)(duration / Get(data, mvhd + (wide ? 28 : 20)));
	}

	private static int Find(byte[] data, int from, int to, string type)
	{
		for(int at = from; at + 8 <= to;)
		{
			if(Encoding.ASCII.GetString(data, at + 4, 4) == type)
			{
				return at;
			}
			long size = Get(data, at);
			size = size == 1 ? (long)(Get(data, at + 8) * 4294967296.0) + Get(data, at + 12) : size == 0 ? to - at : size;
			at += (int)Math.Min(size, to - at);
		}
		throw new InvalidDataException("no " + type + " box");
	}

	private static void Box(byte[] data, int at, uint size, string type)
	{
		Put(data, at, size);
		Encoding.ASCII.GetBytes(type).CopyTo(data, at + 4);
	}

	private static void Put(byte[] data, int at, uint value)
	{
		for(int i = 0; i < 4; ++i)
		{
			data[at + i] = (byte)(value >> (24 - 8 * i));
		}
	}

	private static uint Get(byte[] data, int at)
	{
		return (uint)(data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3]);
	}
}

/// <summary>
/// The video player: it loads a movie file, says when it is ready, and when it has played to its end.
/// </summary>
public class MediaPlayerCtrl : MonoBehaviour
{
	public Action OnReady;
	public Action OnEnd;
	public bool m_bLoop;

	private string m_file;
	private bool m_ready;
	private float m_end = -1;

	/// <summary>
	/// A file: url names a file on this machine; when it exists OnReady is called on the next frame.
	/// </summary>
	public void Load(string url)
	{
		m_file = url.StartsWith("file:") ? Path.GetFullPath(url.Substring(5)) : url;
		m_ready = File.Exists(m_file);
		Console.WriteLine("Video player: " + (m_ready ? "loaded " : "did not find ") + m_file);
	}

	public void Play()
	{
		m_end = Time.time + Mp4.Duration(m_file);
	}

	public void UnLoad()
	{
		m_ready = false;
		m_end = -1;
	}

	private void Update()
	{
		if(m_ready)
		{
			m_ready = false;
			OnReady?.Invoke();
		}
		else if(m_end >= 0 && Time.time >= m_end)
		{
			m_end = m_bLoop ? Time.time + Mp4.Duration(m_file) : -1;
			if(!m_bLoop)
			{
				OnEnd?.Invoke();
			}
		}
	}
}

/// <summary>
/// The old TV look laid over the camera's picture.
/// </summary>
public class OLDTVScreen : MonoBehaviour
{
	public float screenSaturation;
	public float noiseMagnetude;
}

namespace Parse
{
	/// <summary>
	/// The config last fetched from the server; with no server it holds no keys.
	/// </summary>
	public class ParseConfig
	{
		private Dictionary<string, object> m_values = new Dictionary<string, object>();

		public static ParseConfig CurrentConfig { get; } = new ParseConfig();

		public bool TryGetValue<T>(string key, out T result)
		{
			object value;
			bool found = m_values.TryGetValue(key, out value) && value is T;
			result = found ? (T)value : default(T);
			return found;
		}
	}
}
