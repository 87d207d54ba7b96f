#:package MongoDB.Bson@3.14.0
#:package BouncyCastle.Cryptography@2.7.0
#:property Nullable=disable
// Makes the game's data files again from their readable sources beside them (run: dotnet run src/Assets/Resources/MakeData.cs):
//   MySource_*.json   -> MySource_*.txt    the static tables, base64 of BSON, as JsonParse reads them;
//   Devil/Crypt/*.json -> Devil/Crypt/*.txt JSON encrypted as Crypt.EncryptRJ256FromKey does with Extern.SAVE_KEY / SAVE_IV.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using MongoDB.Bson;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

const string SAVE_KEY = "SAVE_KEY_PLACEHOLDER", SAVE_IV = "SAVE_IV_PLACEHOLDER";	// Extern.SAVE_KEY, Extern.SAVE_IV

string root = Here();
var compact = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
foreach (string json in Directory.GetFiles(root, "MySource_*.json"))
{
	byte[] bson = BsonDocument.Parse(File.ReadAllText(json)).ToBson();
	File.WriteAllText(Path.ChangeExtension(json, ".txt"), Convert.ToBase64String(bson));
}
foreach (string json in Directory.GetFiles(Path.Combine(root, "Devil", "Crypt"), "*.json"))
{
	string text = JsonNode.Parse(File.ReadAllText(json)).ToJsonString(compact);
	File.WriteAllText(Path.ChangeExtension(json, ".txt"), Encrypt(text, SAVE_KEY, SAVE_IV));
}

// Rijndael with a 256-bit block, CBC, PKCS7; key and IV are the UTF-8 bytes of the strings cut or padded with zeros to 32 bytes
static string Encrypt(string text, string key, string iv)
{
	var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(256)), new Pkcs7Padding());
	cipher.Init(true, new ParametersWithIV(new KeyParameter(Bytes32(key)), Bytes32(iv)));
	return Convert.ToBase64String(cipher.DoFinal(Encoding.UTF8.GetBytes(text)));
}

static byte[] Bytes32(string text)
{
	byte[] bytes = new byte[32], src = Encoding.UTF8.GetBytes(text);
	Array.Copy(src, bytes, Math.Min(src.Length, 32));
	return bytes;
}

static string Here([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
