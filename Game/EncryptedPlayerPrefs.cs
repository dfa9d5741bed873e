/*
 * Saves whole numbers in PlayerPrefs as encrypted text, and reads them back by decrypting the text
 * and parsing it.
 */
using UnityEngine;

/// <summary>
/// Whole numbers kept in PlayerPrefs as encrypted text.
/// </summary>
public class EncryptedPlayerPrefs
{
	public static int GetInt(string key, int defaultValue)
	{
		int value;
		// A missing key reads as an empty string, which Decrypt returns unchanged, so TryParse
		// fails and the default is returned.
		if (int.TryParse(Encryption.Decrypt(PlayerPrefs.GetString(key, string.Empty)), out value))
			return value;
		return defaultValue;
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetString(key, Encryption.Encrypt(value.ToString()));
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}
}
