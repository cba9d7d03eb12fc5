/*
 * Provides two legacy text transforms. EscapeString turns #n# numeric codes into characters.
 * EncryptText maps each character to one byte of the system ANSI encoding from LegacyLibrary, then
 * either XORs it with a repeating key or inverts it when no key is given. A leading char 255 and a
 * trailing char 254 become spaces before the byte transform, and spaces landing at those ends of
 * the output become 'ÿ' and 'þ'.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Evvovio.Legacy.File;
using Evvovio.Legacy.Settings;
using Serilog;

namespace Evvovio.Legacy
{
    /// <summary>
    /// Implements a simple encryption and decryption algorithm.
    /// </summary>
    [Obsolete("Nur verwenden, wann Kompatibiliät zu altem Code erforderlich ist.")]
    [ComVisible(false)]
    public static class EvvovioCryptography
    {
        /// <summary>
        /// Reinigt Zeichten vor der Verschlüsselung.
        /// </summary>
        /// <param name="text">Der Klartext.</param>
        /// <returns>Der gereinigte Text.</returns>
        public static string EscapeString(string text)
        {
            // A null input is treated as empty and yields an empty string.
            if (text == null)
            {
                text = string.Empty;
            }

            var result = string.Empty;
            for (var i = 0; i < text.Length; i++)
            {
                var chr = text[i];
                if (chr == '#')
                {
                    var index = text.IndexOf('#', i + 1);
                    // A code is taken only when the next '#' lies 2 to 4 positions ahead, so one
                    // to three characters sit between the markers and int.TryParse must accept
                    // them. Otherwise the '#' is copied as is and scanning continues at the next
                    // character.
                    if (index > 0 && index - i <= 4 && index - i > 1 && int.TryParse(text.Substring(i + 1, index - i - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var code))
                    {
                        // The parsed number becomes the character, and i jumps to the closing '#'
                        // so the loop increment resumes after it. For example "a#65#b" yields
                        // "aAb", while "#1234#" stays unchanged because four digits exceed the
                        // window.
                        chr = (char)code;
                        i = index;
                    }
                }

                result += chr.ToString();
            }

            System.Diagnostics.Debug.Assert(result != null, "result != null");
            return result;
        }

        /// <summary>
        /// Verschlüsselt einen Text mit einem Key von 1 Geheimtext-Zeichen.
        /// </summary>
        /// <param name="value">Der Klartext.</param>
        /// <param name="key">Der Geheimtext.</param>
        /// <returns>Der verschlüsselte Text.</returns>
        public static string EncryptText(string value, string key)
        {
            var result = new StringBuilder();
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // This must follow the empty check because it indexes value[0]. A leading char 255 is
            // replaced by a space before transforming, and a trailing char 254 is handled the same
            // way below.
            if (value[0] == Convert.ToChar(255))
            {
                value = string.Concat(" ", value.AsSpan(1));
            }

            if (value[value.Length - 1] == Convert.ToChar(254))
            {
                value = string.Concat(value.AsSpan(0, value.Length - 1), " ");
            }

            // i is 1-based, so character i-1 is paired with key[i % key.Length]. With key "ab" the
            // first character uses 'b', the second 'a' and the third 'b' again.
            for (var i = 1; i <= value.Length; i++)
            {
                if (!string.IsNullOrEmpty(key))
                {
#pragma warning disable CA1416 // Method 'SystemEncoding' is unsupported on: 'iOS', 'maccatalyst', 'tvos'
                    // Only the first encoded byte of each character is used, so each character
                    // contributes one byte and the output is as long as the input.
                    var num1 = LegacyLibrary.SystemEncoding.GetBytes(new[] { value[i - 1] })[0];
                    var num2 = LegacyLibrary.SystemEncoding.GetBytes(new[] { key[i % key.Length] })[0];
                    result.Append(LegacyLibrary.SystemEncoding.GetChars(new[] { (byte)(num1 ^ num2) })[0]);
                }
                else
                {
                    var num1 = LegacyLibrary.SystemEncoding.GetBytes(new[] { value[i - 1] })[0];
                    // For a byte b, 256 + ~b equals 255 - b, the bitwise complement. For example,
                    // 65 becomes 190.
                    var chars = LegacyLibrary.SystemEncoding.GetChars(new[] { (byte)(256 + ~num1) });
                    result.Append(chars[0]);
                }

#pragma warning restore CA1416
            }

            // A space produced at the first position is replaced by 'ÿ'.
            if (result[0] == ' ')
            {
                result.Remove(0, 1);
                result.Insert(0, 'ÿ');
            }

            // result holds exactly value.Length characters, so this index is its last one; a space
            // there becomes 'þ'.
            if (result[value.Length - 1] == ' ')
            {
                result.Remove(value.Length - 1, 1);
                result.Append('þ');
            }

            return result.ToString();
        }
    }
}
