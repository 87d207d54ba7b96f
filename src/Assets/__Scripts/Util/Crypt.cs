using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

// Rijndael with a 256-bit block (RJ256), CBC, PKCS7: text in, base64 text out.
// The key and the IV are the UTF-8 bytes of the strings given, cut or padded with zeros to 32 bytes.
public class Crypt
{
	private static string m_Key = null;
	private static string m_Iv = null;

	public static void SetKey(string key)
	{
		m_Key = key;
	}

	public static void SetIv(string iv)
	{
		m_Iv = iv;
	}

	// the session cipher that TitleManager sets after login; plain text until then
	public static string Encrypt(string text)
	{
		return string.IsNullOrEmpty(m_Key) ? text : EncryptRJ256FromKey(text, m_Key, m_Iv);
	}

	public static string Decrypt(string text)
	{
		return string.IsNullOrEmpty(m_Key) ? text : DecryptRJ256FromKey(text, m_Key, m_Iv);
	}

	public static string EncryptRJ256FromKey(string text, string key, string iv)
	{
		byte[] data = Encoding.UTF8.GetBytes(text);
		return Convert.ToBase64String(Process(true, data, key, iv));
	}

	public static string DecryptRJ256FromKey(string text, string key, string iv)
	{
		byte[] data = Convert.FromBase64String(text.Trim());
		return Encoding.UTF8.GetString(Process(false, data, key, iv));
	}

	private static byte[] Process(bool encrypt, byte[] data, string key, string iv)
	{
		PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(256)), new Pkcs7Padding());
		cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(ToBytes(key)), ToBytes(iv)));
		return cipher.DoFinal(data);
	}

	private static byte[] ToBytes(string text)
	{
		byte[] bytes = new byte[32];
		byte[] src = Encoding.UTF8.GetBytes(text ?? string.Empty);
		Array.Copy(src, bytes, Math.Min(src.Length, bytes.Length));
		return bytes;
	}
}
