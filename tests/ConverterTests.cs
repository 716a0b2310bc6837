/*
 * Checks Converter's Encrypt and Decrypt. Text must come back unchanged both with the built-in key
 * and with a key and IV passed in, and a different key must not give it back.
 */
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Solrenix.Tests
{
    public class ConverterTests
    {
        static readonly byte[] _key = Encoding.ASCII.GetBytes("12345678");
        static readonly byte[] _iv = Encoding.ASCII.GetBytes("87654321");

        [Fact]
        public void TextRoundTripsWithTheDefaultKeyAndWithTheCallersKey()
        {
            Assert.Equal("level=7;coins=120", Converter.Converter.Decrypt(Converter.Converter.Encrypt("level=7;coins=120")));
            // Non-ASCII text checks that such characters survive the round trip.
            Assert.Equal("Прогресс", Converter.Converter.Decrypt(Converter.Converter.Encrypt("Прогресс", _key, _iv), _key, _iv));
            Assert.Equal("level=7\ncoins=120\n", Converter.Converter.Decrypt(Converter.Converter.Encrypt("level=7\ncoins=120\n")));
        }

        [Fact]
        public void WrongKeyDoesNotGiveTheTextBack()
        {
            byte[] bytes = Converter.Converter.Encrypt("level=7;coins=120", _key, _iv);
            string text = null;
            // A wrong key may throw or may give other text; either passes, and on a throw text
            // stays null.
            try
            {
                text = Converter.Converter.Decrypt(bytes, Encoding.ASCII.GetBytes("wrongkey"), _iv);
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("level=7;coins=120", text);
        }
    }
}
