using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The saved data's format: AES with the game's key, a fresh IV in front, as Base64.
/// </summary>
public class Encryption
{
	static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("Spine saved data"));

	public static string Encrypt(string text)
	{
		using (var aes = Aes.Create())
		{
			aes.Key = key;
			byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
			byte[] result = new byte[aes.IV.Length + data.Length];
			aes.IV.CopyTo(result, 0);
			data.CopyTo(result, aes.IV.Length);
			return Convert.ToBase64String(result);
		}
	}

	public static string Decrypt(string text)
	{
		if (string.IsNullOrEmpty(text))
			return string.Empty;

		byte[] data = Convert.FromBase64String(text);
		using (var aes = Aes.Create())
		{
			aes.Key = key;
			return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
		}
	}
}
