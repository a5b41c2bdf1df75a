using System;
using UnityEngine;

/// <summary>
/// The user's settings on this phone, kept in the player preferences.
/// </summary>
public class LocalUser
{
	public static LocalUser Instance { get; } = new LocalUser();

	public bool BlackAndWhite
	{
		get { return SaveSystem.GetBool("BlackAndWhite", false); }
		set { SaveSystem.SetBool("BlackAndWhite", value); }
	}

	public bool ShowDateInMovie
	{
		get { return SaveSystem.GetBool("ShowDateInMovie", false); }
		set { SaveSystem.SetBool("ShowDateInMovie", value); }
	}

	public bool FlipCamera
	{
		get { return SaveSystem.GetBool("FlipCamera", false); }
		set { SaveSystem.SetBool("FlipCamera", value); }
	}

	public bool ShowWatermark
	{
		get { return SaveSystem.GetBool("ShowWatermark", true); }
		set { SaveSystem.SetBool("ShowWatermark", value); }
	}

	public int SelectedSkin
	{
		get { return PlayerPrefs.GetInt("SelectedSkin", 0); }
		set { PlayerPrefs.SetInt("SelectedSkin", value); }
	}

	/// <summary>
	/// The light level: 0 for automatic, else 1 to 3.
	/// </summary>
	public int Brightness
	{
		get { return PlayerPrefs.GetInt("Brightness", 0); }
		set { PlayerPrefs.SetInt("Brightness", value); }
	}

	/// <summary>
	/// The date stamped in the movie: today.
	/// </summary>
	public DateTime Date
	{
		get { return DateTime.Today; }
	}

	/// <summary>
	/// Whether the master pack was bought; nothing here sells it.
	/// </summary>
	public bool HasMasterpack { get; set; }
}
