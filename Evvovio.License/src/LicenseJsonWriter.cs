/*
 * Serializes a license as indented JSON with null properties omitted, leaving the caller's stream
 * open.
 */
using Evvovio.Core;
using Newtonsoft.Json;
using System.Text;

namespace Evvovio.License
{
    public static class LicenseJsonWriter
    {
        public static void WriteLicense(License license, Stream stream)
        {
            var serializer = new JsonSerializer
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            };

            // leaveOpen true and CloseOutput false keep the stream open. Disposing both writers at
            // the end flushes the text into it.
            using var streamWriter = new StreamWriter(stream, Encoding.UTF8, -1, true);
            using var jsonTextWriter = new JsonTextWriter(streamWriter)
            {
                CloseOutput = false
            };
            serializer.Serialize(jsonTextWriter, license);
        }
    }
}
