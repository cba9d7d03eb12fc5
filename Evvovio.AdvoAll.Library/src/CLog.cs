/*
 * Writes timestamped log lines either for one given data set or for every data set CEnvironment
 * knows, into Log\AdvoAll under each data directory. LogError always writes; LogInfo and LogDebug
 * write only when LogLevel is at least their level, and LogLevel starts at Error. If there is no
 * data set or a write fails, the line goes to a file under CommonApplicationData instead.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Evvovio.AdvoAll.Library
{
    [StandardModule]
    public sealed class CLog
    {
        private readonly static IFormatProvider DeCulture = new CultureInfo("de");

        /// <summary>
        /// The executable's name, with Service appended when the process is not interactive. It is
        /// computed once, on first use.
        /// </summary>
        private static readonly Lazy<string> _ApplicationName = new Lazy<string>(() => Path.GetFileNameWithoutExtension(Environment.ProcessPath) + (Environment.UserInteractive ? "" : "Service"));

        private static string ApplicationName
        {
			get
			{
				return _ApplicationName.Value;
			}
		}

        private static enLogLevel _LogLevel;
        /// <summary>
        /// When set, it becomes part of the log file name; for example, A gives …-A-&lt;yy&gt;.log.
        /// </summary>
        private static string _LocalConfigId;

        static CLog()
        {
            LogLevel = enLogLevel.Error;
        }

        public static enLogLevel LogLevel
        {
            get
            {
                return _LogLevel;
            }

            set
            {
                _LogLevel = value;
            }
        }

        public static string LocalConfigId
        {
            get
            {
                return _LocalConfigId;
            }

            set
            {
                _LocalConfigId = value;
            }
        }

        /// <summary>
        /// Appends the exception's type, message and stack trace separated by tabs, plus the first
        /// inner exception on a new line. Deeper inner exceptions are left out.
        /// </summary>
        public static void LogError(string Message, CBestand Bestand = null, Exception Exception = null)
        {
            string ExceptionText = $"ERROR {Message}";
            if (Exception is object)
            {
                ExceptionText += $"\t{Exception.GetType().Name}\t{Exception.Message}\t{Exception.StackTrace}";
                var InnerException = Exception.InnerException;
                if (InnerException is object)
                {
                    ExceptionText += $"{Environment.NewLine}InnerException:{InnerException.GetType().Name}\t{InnerException.Message}\t{InnerException.StackTrace}";
                }
            }

            AppendToLogFile(Bestand, ExceptionText);
        }

        public static void LogInfo(string Message, CBestand Bestand = null)
        {
            if (LogLevel >= enLogLevel.Info)
            {
                AppendToLogFile(Bestand, "INFO  " + Message);
            }
        }

        public static void LogDebug(string Message, CBestand Bestand = null)
        {
            if (LogLevel >= enLogLevel.Debug)
            {
                AppendToLogFile(Bestand, "DEBUG " + Message);
            }
        }

        /// <summary>
        /// File name example: Tool.exe running non-interactively on PC1 as U1 with LocalConfigId A
        /// gives ToolService$PC1$U1-A-&lt;yy&gt;.log. Because yy is the two-digit year, each year
        /// starts a new file.
        /// </summary>
        private static void AppendToLogFile(CBestand Bestand, string Message)
        {
            string ApplicationName = CLog.ApplicationName;
            string ConfigId = "";
            if (!string.IsNullOrEmpty(LocalConfigId))
            {
                ConfigId = LocalConfigId + "-";
            }

            string LogFileFQPN = $"{ApplicationName}${CEnvironment.MachineName}${CEnvironment.UserName}-{ConfigId}{DateTime.Today:yy}.log";

            // Logging in alle verfügbaren Bestände
            var Bestände = Bestand is object ? new[] { Bestand } : CEnvironment.Bestände;
            string LogLine = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff ", DeCulture);
            bool UseFallback;
            try
            {
                // A failure stops the loop, so data sets before it keep the line, and the fallback
                // file gets it with the reason added.
                foreach (var CurrentBestand in Bestände)
                {
                    var LogFile = Path.Combine(CurrentBestand.DataDirectory, "Log\\AdvoAll", LogFileFQPN);
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    CConcurrentFile.AppendText(LogFile, LogLine + Message + Environment.NewLine);
                }

                // Kein Bestand vorhanden wegen Kernfehler ? -> Log in eine andere Datei
                UseFallback = !Bestände.Any();
            }
            catch (Exception ex)
            {
                Message += $"{Environment.NewLine}LoggingFallback wegen {ex.Message}";
                UseFallback = true;
            }

            if (UseFallback)
            {
                // The fallback folder is not created here, so it must already exist.
                CConcurrentFile.AppendText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evvovio\Log\", LogFileFQPN), LogLine + Message + Environment.NewLine);
            }

        }

    }
}
