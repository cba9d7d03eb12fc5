/*
 * Wraps access to files that several processes touch at once. Every open goes through OpenFile,
 * which retries an IOException up to five times with a random pause before rethrowing, and Delete
 * retries the same way. Text is read and written with code page 1252. ReadAllText opens the file
 * exclusively, while AppendText lets others read it meanwhile.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Evvovio.AdvoAll.Library
{
    [StandardModule]
    public sealed class CConcurrentFile
    {
        /// <summary>
        /// Code page 1252 is used for all text, so status, action and log files are read and
        /// written with one encoding. .NET has it from the code-pages provider.
        /// </summary>
        private static readonly Encoding _kEncoding = CodePagesEncodingProvider.Instance.GetEncoding(1252);

        public static string ReadAllText(string FQPN)
        {
            using (var streamReader = new StreamReader(OpenFile(FQPN, FileAccess.Read, FileMode.Open, FileShare.None), _kEncoding))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns the exclusive stream still open. The caller owns it and must dispose it to
        /// release the file.
        /// </summary>
        public static Stream ReadAllStream(string FQPN)
        {
            return OpenFile(FQPN, FileAccess.Read, FileMode.Open, FileShare.None);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so an empty Text leaves an empty file.
        /// </summary>
        public static void WriteAllText(string FQPN, string Text)
        {
            using (var streamWriter = new StreamWriter(OpenFile(FQPN, FileAccess.Write, FileMode.Create, FileShare.None), _kEncoding))
            {
                streamWriter.Write(Text);
            }
        }

        public static void AppendText(string FQPN, string Text)
        {
            using (var streamWriter = new StreamWriter(OpenFile(FQPN, FileAccess.Write, FileMode.Append, FileShare.Read), _kEncoding))
            {
                streamWriter.Write(Text);
            }
        }

        /// <summary>
        /// A missing file ends the loop at once. Other IOExceptions are retried: triesDone reaches
        /// 5 after five pauses, so the sixth failure rethrows. UnauthorizedAccessException is not
        /// an IOException and escapes on the first try.
        /// </summary>
        public static void Delete(string FQPN)
        {
            int triesDone = 0;
            while (true)
            {
                try
                {
                    if (File.Exists(FQPN))
                        File.Delete(FQPN);
                    break;
                }

                catch (FileNotFoundException ex)
                {
                    ProjectData.SetProjectError(ex);
                    FileNotFoundException Exception = ex;
                    ProjectData.ClearProjectError();
                    break;
                }
                catch (IOException ex)
                {
                    ProjectData.SetProjectError(ex);
                    IOException Exception = ex;
                    if (triesDone >= 5)
                    {
                        throw;
                    }

                    checked
                    {
                        ++triesDone;
                    }

                    Sleep();
                    ProjectData.ClearProjectError();
                }
            }
        }
        /// <summary>
        /// FileNotFoundException and DirectoryNotFoundException are IOExceptions as well, so a
        /// missing file or folder is also tried six times before the error reaches the caller.
        /// </summary>
        private static Stream OpenFile(string FQPN, FileAccess FileAccess, FileMode FileMode, FileShare FileShare = FileShare.None)
        {
            Stream S;
            int triesDone = 0;
            while (true)
            {
                try
                {
                    S = new FileStream(FQPN, FileMode, FileAccess, FileShare);
                    break;
                }
                catch (IOException ex)
                {
                    ProjectData.SetProjectError(ex);
                    IOException Exception = ex;
                    if (triesDone >= 5)
                        throw;
                    checked { ++triesDone; }
                    Sleep();
                    ProjectData.ClearProjectError();
                }
            }

            return S;
        }


        /// <summary>
        /// The upper bound of GetInt32 is exclusive, so each pause lasts 2 to 99 ms, which varies
        /// the retry timing between processes.
        /// </summary>
        private static void Sleep()
        {
            Thread.Sleep(RandomNumberGenerator.GetInt32(2, 100));
        }
    }
}
