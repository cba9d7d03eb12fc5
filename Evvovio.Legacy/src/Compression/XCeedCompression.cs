using System.IO;
using System.IO.Compression;
using System.Text;

namespace Evvovio.Legacy.Compression
{
    /// <summary>
    /// Compresses texts to the byte blobs of the database (history, Details, Honorare).
    /// The Xceed compression format of the legacy program is not available: this uses the
    /// Deflate compression of .NET, so blobs written by the legacy program cannot be read.
    /// </summary>
    public static class XCeedCompression
    {
        public static byte[] Encode(string text, bool unicode = false)
        {
            using var result = new MemoryStream();
            using (var deflate = new DeflateStream(result, CompressionLevel.Optimal))
            {
                var bytes = GetEncoding(unicode).GetBytes(text);
                deflate.Write(bytes, 0, bytes.Length);
            }

            return result.ToArray();
        }

        public static string Decode(byte[] bytes, bool unicode)
        {
            using var deflate = new DeflateStream(new MemoryStream(bytes), CompressionMode.Decompress);
            using var reader = new StreamReader(deflate, GetEncoding(unicode));
            return reader.ReadToEnd();
        }

        private static Encoding GetEncoding(bool unicode) => unicode ? Encoding.Unicode : LegacyLibrary.SystemEncoding;
    }
}
