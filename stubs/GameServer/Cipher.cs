// Stands in for the server side of the game's session cipher: RJ256 (Rijndael, 256-bit block) CBC with PKCS7, text in and
// base64 out, the key and IV being the UTF-8 bytes of their strings cut or padded with zeros to 32 bytes, as Crypt does.
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace GameServer
{
	static class Cipher
	{
		const string IV = "00000000000000000000000000000000";

		public static string Encrypt(string text, string key)
		{
			return Convert.ToBase64String(Process(true, Encoding.UTF8.GetBytes(text), key));
		}

		public static string Decrypt(string text, string key)
		{
			return Encoding.UTF8.GetString(Process(false, Convert.FromBase64String(text.Trim()), key));
		}

		static byte[] Process(bool encrypt, byte[] data, string key)
		{
			var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(256)), new Pkcs7Padding());
			cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(Bytes(key)), Bytes(IV)));
			return cipher.DoFinal(data);
		}

		static byte[] Bytes(string text)
		{
			byte[] bytes = new byte[32];
			byte[] src = Encoding.UTF8.GetBytes(text);
			Array.Copy(src, bytes, Math.Min(src.Length, 32));
			return bytes;
		}
	}
}
