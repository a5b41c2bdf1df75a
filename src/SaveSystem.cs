using System;
using UnityEngine;

/// <summary>
/// Keeps flags and dates in the player preferences.
/// </summary>
public static class SaveSystem
{
	public static bool GetBool(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static DateTime GetDate(string key, DateTime defaultValue)
	{
		string text = PlayerPrefs.GetString(key, string.Empty);
		return text == string.Empty ? defaultValue : DateTime.FromBinary(long.Parse(text));
	}

	public static void SetDate(string key, DateTime value)
	{
		PlayerPrefs.SetString(key, value.ToBinary().ToString());
	}
}
