using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BelneLia.BatchPlus.Common
{
    /// <summary>
    /// Compresses and decompresses the text that Batch Plus stores compressed, such as comments.
    /// Compressed text is the prefix followed by the deflated UTF-8 text in Base64. The style
    /// sheets call it as the extension object urn:StringCompress.
    /// </summary>
    public class StringCompressor
    {
        private const string COMPRESSED_PREFIX = "@UYX<C51FBICF";

        /// <summary>
        /// Returns the text in its compressed form.
        /// </summary>
        public string CompressString(string strText)
        {
            byte[] textBytes = Encoding.UTF8.GetBytes(strText);
            MemoryStream compressedStream = new MemoryStream();
            using (DeflateStream deflateStream = new DeflateStream(compressedStream, CompressionMode.Compress))
            {
                deflateStream.Write(textBytes, 0, textBytes.Length);
            }
            return COMPRESSED_PREFIX + Convert.ToBase64String(compressedStream.ToArray());
        }

        /// <summary>
        /// Returns the text that CompressString compressed.
        /// </summary>
        /// <exception cref="ArgumentException">When the text is not compressed text</exception>
        public string DecompressString(string strCompressed)
        {
            if (strCompressed == null || !strCompressed.StartsWith(COMPRESSED_PREFIX, StringComparison.Ordinal))
                throw new ArgumentException("The text is not compressed.", "strCompressed");
            try
            {
                byte[] compressedBytes = Convert.FromBase64String(strCompressed.Substring(COMPRESSED_PREFIX.Length));
                using (DeflateStream deflateStream = new DeflateStream(new MemoryStream(compressedBytes), CompressionMode.Decompress))
                using (StreamReader reader = new StreamReader(deflateStream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            // Damaged data fails as InvalidDataException, or as IOException under Mono.
            catch (Exception ex) when (ex is FormatException || ex is InvalidDataException || ex is IOException)
            {
                throw new ArgumentException("The compressed text is damaged.", "strCompressed", ex);
            }
        }
    }
}
