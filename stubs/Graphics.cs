// Stand-in for the game engine's values, textures, cameras, lights, sound and movie player
// (UnityEngine): textures hold real pixels, the webcam sees CAMERA_IMAGE, and the camera's Render
// draws the raw images on screen into its target (no lights, no shaders).
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine.UI;

namespace UnityEngine
{
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1, 1, 1); } }

		public static Color black { get { return new Color(0, 0, 0); } }

		public static Color blue { get { return new Color(0, 0, 1); } }

		public static Color red { get { return new Color(1, 0, 0); } }

		public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	/// <summary>
	/// An image: its pixels are kept bottom row first.
	/// </summary>
	public class Texture : Object
	{
		internal Color[] m_pixels;

		public int width { get; private set; }

		public int height { get; private set; }

		public TextureWrapMode wrapMode;

		internal void Resize(int width, int height, Color fill)
		{
			this.width = width;
			this.height = height;
			m_pixels = Enumerable.Repeat(fill, width * height).ToArray();
		}

		/// <summary>
		/// Takes the size and pixels of a PNG or JPEG image.
		/// </summary>
		internal void Decode(byte[] data)
		{
			ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			Resize(image.Width, image.Height, Color.black);
			for(int i = 0; i < m_pixels.Length; ++i)
			{
				int top = ((height - 1 - i / width) * width + i % width) * 4;
				m_pixels[i] = new Color(image.Data[top] / 255f, image.Data[top + 1] / 255f, image.Data[top + 2] / 255f, image.Data[top + 3] / 255f);
			}
		}

		/// <summary>
		/// The nearest pixel to u, v (0 to 1 from the bottom left), clamped to the edges.
		/// </summary>
		internal Color Sample(float u, float v)
		{
			int x = Math.Clamp((int)(u * width), 0, width - 1);
			int y = Math.Clamp((int)(v * height), 0, height - 1);
			return m_pixels[y * width + x];
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			Resize(width, height, Color.white);
		}

		public bool LoadImage(byte[] data)
		{
			Decode(data);
			return true;
		}

		/// <summary>
		/// Copies the source rect of the active render texture to x, y of this one.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			for(int y = 0; y < (int)source.height; ++y)
			{
				for(int x = 0; x < (int)source.width; ++x)
				{
					m_pixels[(destY + y) * width + destX + x] = from.m_pixels[((int)source.y + y) * from.width + (int)source.x + x];
				}
			}
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			return Enumerable.Range(0, blockWidth * blockHeight).Select(i => m_pixels[(y + i / blockWidth) * width + x + i % blockWidth]).ToArray();
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth)
		{
			Resize(width, height, Color.black);
		}
	}

	public struct WebCamDevice
	{
		public WebCamDevice(string name, bool isFrontFacing)
		{
			this.name = name;
			this.isFrontFacing = isFrontFacing;
		}

		public string name { get; private set; }

		public bool isFrontFacing { get; private set; }
	}

	/// <summary>
	/// A phone camera's live picture: the CAMERA_IMAGE file, or a blank grey frame without it.
	/// </summary>
	public class WebCamTexture : Texture
	{
		/// <summary>
		/// The phone's cameras: a back camera, then a front camera, unless the host gives others.
		/// </summary>
		public static WebCamDevice[] devices = { new WebCamDevice("Back Camera", false), new WebCamDevice("Front Camera", true) };

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
		{
			this.deviceName = deviceName;
			Resize(requestedWidth, requestedHeight, new Color(.5f, .5f, .5f));
		}

		public string deviceName { get; private set; }

		public bool isPlaying { get; private set; }

		public bool videoVerticallyMirrored { get { return false; } }

		public void Play()
		{
			string image = Environment.GetEnvironmentVariable("CAMERA_IMAGE");
			if(!string.IsNullOrEmpty(image))
			{
				Decode(File.ReadAllBytes(image));
			}
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;

		/// <summary>
		/// The scene's enabled camera.
		/// </summary>
		public static Camera main
		{
			get { return Engine.Components<Camera>(Engine.Objects.Where(o => o.activeInHierarchy)).FirstOrDefault(c => c.enabled); }
		}

		/// <summary>
		/// Draws into the target what the screen shows: each active, enabled raw image's texture
		/// through its uv rect, scaled to the target.
		/// </summary>
		public void Render()
		{
			RenderTexture t = targetTexture;
			foreach(RawImage image in Engine.Components<RawImage>(Engine.Objects).Where(i => i.isActiveAndEnabled && i.texture != null))
			{
				Rect uv = image.uvRect;
				for(int i = 0; i < t.m_pixels.Length; ++i)
				{
					t.m_pixels[i] = image.texture.Sample(uv.x + (i % t.width + .5f) / t.width * uv.width, uv.y + (i / t.width + .5f) / t.height * uv.height);
				}
			}
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;

		public float volume = 1f;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	/// <summary>
	/// The phone's one microphone.
	/// </summary>
	public static class Microphone
	{
		public static string[] devices { get { return new[] { "Microphone" }; } }

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			Console.WriteLine("Microphone: on");
			return new AudioClip();
		}

		public static void End(string deviceName)
		{
			Console.WriteLine("Microphone: off");
		}
	}

	public enum FullScreenMovieControlMode
	{
		Full
	}

	public enum FullScreenMovieScalingMode
	{
		AspectFit
	}

	/// <summary>
	/// The phone's movie player: a file:// address is a file on this machine, any other name is one
	/// of the app's bundled movies under the streaming-assets folder.
	/// </summary>
	public static class Handheld
	{
		public static void PlayFullScreenMovie(string path, Color bgColor)
		{
			string file = path.StartsWith("file://") ? path.Substring(7) : Path.Combine(Device.Root, "StreamingAssets", path);
			Console.WriteLine(File.Exists(file) ? "Movie player: playing " + file : "Movie player: " + path + " was not found");
		}

		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			PlayFullScreenMovie(path, bgColor);
		}
	}
}
