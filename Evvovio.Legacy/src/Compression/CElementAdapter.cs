using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Evvovio.Legacy.Compression
{
    /// <summary>
    /// Loads the XML files of the legacy CElement format as XDocument.
    /// </summary>
    public static class CElementAdapter
    {
        private static readonly Regex DeclaredEncoding = new("encoding=\"([^\"]+)\"");
        private static readonly Regex AttributeValue = new("=\"([^\"]*)\"");
        private static readonly Regex RawAmpersand = new("&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)");

        static CElementAdapter()
        {
            // The legacy files are written in the Windows code page (e.g. encoding="Windows-1252").
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Loads a file of the legacy writer, which leaves '&amp;' and '&lt;' in attribute values unescaped.
        /// </summary>
        public static XDocument Load(string path)
        {
            var bytes = System.IO.File.ReadAllBytes(path);
            var declared = DeclaredEncoding.Match(Encoding.ASCII.GetString(bytes, 0, System.Math.Min(bytes.Length, 100)));
            var encoding = declared.Success ? Encoding.GetEncoding(declared.Groups[1].Value) : Encoding.UTF8;
            using var reader = new StreamReader(new MemoryStream(bytes), encoding, true);
            var text = AttributeValue.Replace(
                reader.ReadToEnd(),
                m => "=\"" + RawAmpersand.Replace(m.Groups[1].Value, "&amp;").Replace("<", "&lt;") + "\"");
            return XDocument.Parse(text);
        }

        /// <summary>
        /// Loads well-formed XML, whose attribute values are escaped already.
        /// </summary>
        public static XDocument LoadWithoutEscapingXmlAttributeValues(Stream stream)
        {
            return XDocument.Load(stream);
        }
    }
}
