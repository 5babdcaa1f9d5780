using System.Text;
using WelneTro.Encryption;
using Xunit;

namespace Tests.Base
{
    public class EncryptionTests
    {
        private const string Key = "K3y-0123456789abcdefghij";

        [Theory]
        [InlineData(EncryptionType.AES)]
        [InlineData(EncryptionType.DES)]
        [InlineData(EncryptionType.TripleDES)]
        public void EncryptThenDecryptGivesThePlainTextBack(EncryptionType type)
        {
            BaseEncrypt encrypt;
            Assert.True(BaseEncrypt.TryGetEncrypt(type, out encrypt));
            Assert.Equal(type, encrypt.EncryptType);

            byte[] plain = Encoding.UTF8.GetBytes("设备配置 device config 0123456789");
            byte[] cipher = encrypt.Encrypt(plain, Key);

            Assert.NotNull(cipher);
            Assert.NotEqual(plain, cipher);
            // CBC with PKCS7 pads to whole blocks (16 bytes for AES, 8 for DES/3DES).
            Assert.Equal(0, cipher.Length % (type == EncryptionType.AES ? 16 : 8));
            Assert.True(cipher.Length > plain.Length);
            Assert.Equal(plain, encrypt.Decrypt(cipher, Key));
        }

        [Theory]
        [InlineData(EncryptionType.AES)]
        [InlineData(EncryptionType.DES)]
        [InlineData(EncryptionType.TripleDES)]
        public void DecryptWithWrongKeyGivesNull(EncryptionType type)
        {
            BaseEncrypt encrypt;
            Assert.True(BaseEncrypt.TryGetEncrypt(type, out encrypt));
            byte[] plain = Encoding.UTF8.GetBytes("设备配置 device config 0123456789");
            byte[] cipher = encrypt.Encrypt(plain, Key);

            // With these inputs the wrong key breaks the PKCS7 padding: Decrypt logs it and gives null.
            byte[] result = encrypt.Decrypt(cipher, "X" + Key.Substring(1));
            Assert.Null(result);
        }

        [Fact]
        public void NoneHasNoAlgorithm()
        {
            BaseEncrypt encrypt;
            Assert.False(BaseEncrypt.TryGetEncrypt(EncryptionType.None, out encrypt));
            Assert.Null(encrypt);
        }
    }
}
