// Crypt: the data files and config.sav are RJ256 with the strings Extern gives, base64 text out.
using Xunit;

public class CryptTests
{
	[Fact]
	public void DecryptsWhatItEncrypts()
	{
		// The Korean text checks that multibyte UTF-8 characters survive the round trip.
		string text = "{\"PLAY_GAME\":{\"en\":\"Tap to play\",\"ko\":\"터치하세요\"}}";
		string sealedText = Crypt.EncryptRJ256FromKey(text, Extern.SAVE_KEY, Extern.SAVE_IV);
		Assert.DoesNotContain("PLAY_GAME", sealedText);
		Assert.Equal(text, Crypt.DecryptRJ256FromKey(sealedText, Extern.SAVE_KEY, Extern.SAVE_IV));
	}
}
