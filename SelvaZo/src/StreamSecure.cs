using System.IO;
using System.Text;

namespace SelvaZo
{
    /// <summary>
    /// Writes text to a stream, encrypted with the product's Encryptor when asked.
    /// </summary>
    public class StreamSecureWriter : StreamWriter
    {
        public StreamSecureWriter(Stream stream, Encoding encoding)
            : base(stream, encoding)
        {
        }

        public void Write(string text, bool encrypt)
        {
            using (Encryptor e = new Encryptor())
            {
                base.Write(encrypt ? e.EncryptText(text) : text);
            }
        }
    }

    /// <summary>
    /// Reads back what StreamSecureWriter wrote encrypted.
    /// </summary>
    public class StreamSecureReader : StreamReader
    {
        public StreamSecureReader(Stream stream)
            : base(stream)
        {
        }

        public override string ReadToEnd()
        {
            using (Encryptor e = new Encryptor())
            {
                return e.DecryptText(base.ReadToEnd());
            }
        }
    }
}
