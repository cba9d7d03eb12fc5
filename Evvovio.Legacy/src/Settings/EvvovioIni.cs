/*
 * Reads values from the ini file whose path the shared drive mapper holds, using the native
 * profile-string call, and maps each result through the mapper. The constructor only checks that
 * the file can be opened and logs failures without throwing.
 */
using System;
using System.IO;
using Evvovio.Legacy.File;
using Serilog;

namespace Evvovio.Legacy.Settings
{
    internal class EvvovioIni : IEvvovioIni
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForContext<EvvovioIni>();
        private readonly DriveMapper driveMapper;

        public EvvovioIni(DriveMapper driveMapper)
        {
            this.driveMapper = driveMapper;
#pragma warning disable CA1422
            CheckIniAccessability();
#pragma warning restore CA1422
        }

        /// <inheritdoc/>
        public string ReadValue(string key, string section = "Benutzer Default")
        {
            var result = new char[255];

            // The native call returns the number of characters copied without the terminator,
            // which must equal the index of the first '\0' in the 255-char buffer. A 4-character
            // value returns 4 with '\0' at index 4; a missing key yields the empty default,
            // returning 0 with '\0' at index 0.
            if (NativeMethods.GetPrivateProfileString(section, key, string.Empty, result, 255, driveMapper.IniPath) != Array.IndexOf(result, char.MinValue))
            {
                throw new InvalidOperationException("StringBuilder ist zu klein");
            }

            // Every value passes through MapPath, not only paths. The trim drops the zero-filled
            // rest of the buffer.
            return driveMapper.MapPath(new string(result).Trim('\0'));
        }

        private void CheckIniAccessability()
        {
            FileStream fs = null;
            try
            {
                fs = System.IO.File.OpenRead(driveMapper.IniPath);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error(e, "Auf die Ini-Datei \"{MappedIniPath}\" kann wegen fehlender Berechtigungen nicht zugegriffen werden.", driveMapper.IniPath);
            }
            catch (IOException e)
            {
                Log.Error(e, "Die Ini-Datei \"{MappedIniPath}\" kann nicht lesend geöffnet werden.", driveMapper.IniPath);
            }
            catch (Exception e) when (e is NullReferenceException || e is ArgumentException)
            {
                // A null or empty IniPath makes OpenRead throw an ArgumentException type, which is
                // logged as a missing ini path.
                Log.Error(e, "Es wurde kein gültiger Ini-Pfad gefunden/gesetzt.");
            }
            finally
            {
                fs?.Dispose();
            }
        }
    }
}
