/*
 * Holds one saved video and its thumbnail for a list entry. SetVideo loads the thumbnail into the
 * preview and stores both paths, which Play, DeleteVideo and SaveToCamera then use.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class VideoHolder : UIState
{
	public RawImage PreviewWindow;

	private string m_vidPath = string.Empty;
	private string m_thumbPath = string.Empty;

	public void SetVideo(string path, string thumbnailPath)
	{
		Texture2D tex = new Texture2D(200, 200);
		// LoadImage resizes the texture to the image's own size, so the 200x200 size above is only
		// a placeholder.
		tex.LoadImage(File.ReadAllBytes(thumbnailPath));
		PreviewWindow.texture = tex;
		m_vidPath = path;
		m_thumbPath = thumbnailPath;
	}

	public void Play()
	{
		Handheld.PlayFullScreenMovie("file://" + m_vidPath, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
	}

	public void Share()
	{
		Everyplay.ShowSharingModal();
	}

	public void DeleteVideo()
	{
		DoDeleteVideo();
	}

	private void DoDeleteVideo()
	{
		try
		{
			// Destroy takes effect at the end of the frame, so both file deletions below still
			// run. File errors are ignored.
			Destroy(gameObject);
			File.Delete(m_vidPath);
			File.Delete(m_thumbPath);
		}
		catch(Exception)
		{
		}
	}

	public void SaveToCamera()
	{
		bool first = SaveSystem.GetBool("FirstSaveTry", true);
		if(first)
		{
			Toolbar.ShowOSMessage("Saving", "Your videos are automatically saved to the camera roll. If you have problems with this, check Settings -> Retro VHS to make sure Photos is enabled.");
		}
		// The flag is cleared after the first call, so the hint appears only once.
		SaveSystem.SetBool("FirstSaveTry", false);

		ISN_Singleton<IOSVideoManager>.Instance.SaveVideoToAlbum(m_vidPath);
	}
}
