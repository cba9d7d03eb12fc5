using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.XPath;
using Evvovio.Legacy.Compression;
using System.Timers;
using System.Xml.Linq;
using Timer = System.Timers.Timer;
using System.IO.Compression;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace Evvovio.AdvoAll.Library
{
    public class CAdvoAllConnector : IDisposable
    {
        /// <summary>
        /// HRESULT for a missing network path; only this error is rethrown from the polling helpers
        /// so the timer can log the lost connection once instead of per tick.
        /// </summary>
        private const int _kNetworkPathNotFound = unchecked((int)0x80070035);

        private static bool _TestMode = false;

        private Timer __Timer;

        private string _ProgramName;
        private CBestand _Bestand;
        private string _CommonConfigPath;
        private string _LastSettings;
        private DateTime _LastCommonConfigTimestamp;
        private bool _WritingConfig;
        private string _SpecificActionFQPN;
        private string _CommonActionFQPN;

        #region Event CloseSignal

        public delegate void CloseSignalEventHandler(EnCloseReason Reason);
        private CloseSignalEventHandler CloseSignalEvent;

        public event CloseSignalEventHandler CloseSignal
        {
            add
            {
                CloseSignalEvent += value;
            }
            remove
            {
                CloseSignalEvent -= value;
            }
        }

        #endregion

        #region Event ConfigChanged

        public delegate void ConfigChangedEventHandler();
        private ConfigChangedEventHandler ConfigChangedEvent;

        public event ConfigChangedEventHandler ConfigChanged
        {
            add
            {
                ConfigChangedEvent += value;
            }
            remove
            {
                ConfigChangedEvent -= value;
            }
        }

        #endregion

        public string IniPath
        {
            get
            {
                return _IniPath;
            }
        }
        private string _IniPath;

        // Konfigurationen auf einem Computer durch einen Parameter überschreiben
        public string LocalConfigOverrideId
        {
            get
            {
                return _LocalConfigOverrideId;
            }
        }
        private string _LocalConfigOverrideId;

        private Timer _Timer
        {
            get
            {
                return __Timer;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                {
                    var withBlock = __Timer;
                    if (withBlock is object)
                    {
                        withBlock.Elapsed -= Timer_Elapsed;
                    }
                }

                __Timer = value;
                {
                    var withBlock = __Timer;
                    if (withBlock is object)
                    {
                        withBlock.Elapsed += Timer_Elapsed;
                    }
                }
            }
        }

        public CAdvoAllConnector()
        {
            // Code page 1252 of AdvoAll.cfg and its backups comes from the code-pages provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _Timer = new System.Timers.Timer();
            // The delegate is kept in a field so the garbage collector does not collect it while
            // native code still holds it.
            _ConsoleEventHandler = new ConsoleEventHandler(Console_Ctrl_Handler);
        }

        #region API

        /// <summary>
        /// Start the connector component with a FQPN to a INI.
        /// </summary>
        /// <param name="ProgramName">The name of a program.</param>
        /// <param name="IniPath">FQPN to the INI file. The better place is the AdvoAll root directory.</param>
        /// <param name="ConfigId">Optional parameter. Use the program configuration of this given id eg. "Test" or "Pilot" and not the configuration of the current computer.</param>
        /// <remarks>'evvovio.ini' for 'sync-server' and '\\server\daten\firmen\advoall\advoall.ini' for 'client'</remarks>
        public void Init(string ProgramName, string IniPath, string ConfigId = "")
        {
            try
            {
                _ProgramName = ProgramName;
                _Bestand = new CBestand(IniPath, "");
                _IniPath = IniPath;
                _LocalConfigOverrideId = ConfigId;
                _CommonConfigPath = Path.Combine(_Bestand.AdvoAllDirectory, "AdvoAll.cfg");
                try
                {
                    _LastSettings = this.ReadConfig();
                    _SpecificActionFQPN = _Bestand.GetActionFQPN(_ProgramName, this.LocalConfigOverrideId);
                    _CommonActionFQPN = _Bestand.GetActionFQPN(_ProgramName, CEnvironment.MachineName, "", this.LocalConfigOverrideId);
                    this.WriteAliveStatus(true);
                }
                catch (Exception ex) when (ex.HResult == _kNetworkPathNotFound)
                {
                    this.LogNetworkDriveErrors(ConnectionLost: true);
                }

                CLog.LogInfo("Programm wird gestartet", _Bestand);

                _Timer.Interval = TimeSpan.FromSeconds(2).TotalMilliseconds;
                _Timer.Start();

                SystemEvents.SessionEnding += this.SystemEvents_SessionEnding;
                SetConsoleCtrlHandler(_ConsoleEventHandler, true);
            }
            catch (Exception ex)
            {
                CLog.LogError("Init", _Bestand, ex);
                throw;
            }
        }

        /// <summary>
        /// Read the common configuration without any program specific information.
        /// </summary>
        /// <returns>The local configuration as XML string.</returns>
        public string ReadAdvoAllConfig()
        {
            string result;

            var lLocalConfig = this.GetLocalConfigElement(this.ReloadCommonConfig());
            var lDoc = new XDocument(lLocalConfig);
            if (lLocalConfig is null)
            {
                result = null;
            }
            else
            {
                // Only the local config element and its attributes remain; program settings below
                // it are dropped.
                lDoc.Root.Elements().Remove();
                result = lDoc.ToString();
            }

            return result;
        }

        public string ReadConfig()
        {
            return GetInnerXML(this.GetLocalConfigElement(this.ReloadCommonConfig()));
        }

        public void WriteConfig(string XmlData)
        {
            var lCommonConfig = this.ReloadCommonConfig();
            var lLocalConfig = this.GetLocalConfigElement(lCommonConfig);

            if (lLocalConfig is null)
            {
                throw new InvalidOperationException("Keine Konfiguration zum Speichern gefunden.");
            }

            // The program's local config holds exactly one child element, the parsed XmlData;
            // anything there before is removed.
            lLocalConfig.Elements().Remove();
            lLocalConfig.Add(XElement.Parse(XmlData));

            // Comparing the normalized inner XML skips the write and backup when nothing changed,
            // so the file timestamp and other programs stay untouched.
            if (GetInnerXML(lLocalConfig) != (_LastSettings ?? ""))
            {
                try
                {
                    // Set while writing so the timer does not treat this connector's own write as
                    // an outside change and raise ConfigChanged.
                    _WritingConfig = true;
                    // The prolog names Windows-1252, matching the encoding used for the zipped
                    // backups.
                    CConcurrentFile.WriteAllText(_CommonConfigPath, "<?xml version=\"1.0\" encoding=\"Windows-1252\"?>\r\n" + lCommonConfig.ToString());
                    // Taking the timestamp after the write keeps the next timer tick from seeing
                    // this write as a change.
                    _LastCommonConfigTimestamp = System.IO.File.GetLastWriteTimeUtc(_CommonConfigPath);
                    _LastSettings = GetInnerXML(lLocalConfig);
                    // Versioning runs only after the main file is written; a failure here is
                    // logged and rethrown, though the file is already saved.
                    this.VersionizeCommonConfig(lCommonConfig);
                }
                catch (Exception ex)
                {
                    CLog.LogError("Fehler beim Schreiben der Anwendungseinstellungen", _Bestand, ex);
                    throw;
                }
                finally
                {
                    _WritingConfig = false;
                }
            }
        }

        #endregion

        #region implements IDisposable

        #region IDisposable Support

        // To detect redundant calls
        private bool disposedValue = false;

        protected virtual void Dispose(bool Disposing)
        {
            if (!disposedValue)
            {
                if (Disposing)
                {
                    CLog.LogInfo("Programm wird beendet", _Bestand);

                    SystemEvents.SessionEnding -= this.SystemEvents_SessionEnding;
                    SetConsoleCtrlHandler(_ConsoleEventHandler, false);

                    this.ExitProgram();
                    _Timer?.Dispose();
                    _Timer = null;
                }
            }

            // Set even when called without disposing, so later calls do nothing.
            disposedValue = true;
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private

        private void VersionizeCommonConfig(XDocument CommonConfig)
        {
            using (var lArchive = ZipFile.Open(Path.ChangeExtension(_CommonConfigPath, "bak"), ZipArchiveMode.Update))
            {
                // The entry name carries the local time to milliseconds, e.g. AdvoAll-05.03.2024
                // 14:07:09.123.cfg, so each save adds a new entry to the .bak zip.
                var lEntryName = string.Format(@"{0}-{1:dd.MM.yyyy HH:mm:ss.fff}{2}"
                    , Path.GetFileNameWithoutExtension(_CommonConfigPath)
                    , DateTime.Now
                    , Path.GetExtension(_CommonConfigPath));
                var lEntry = lArchive.CreateEntry(lEntryName);
                using (var lStream = new StreamWriter(lEntry.Open(), Encoding.GetEncoding(1252)))
                {
                    lStream.Write(CommonConfig.ToString());
                }
            }
        }

        private XDocument ReloadCommonConfig()
        {
            // Storing the timestamp on every reload keeps CheckIfConfigIsChanged from reloading
            // again until the file is written after this read.
            _LastCommonConfigTimestamp = System.IO.File.GetLastWriteTimeUtc(_CommonConfigPath);

            XDocument lCommonConfig;
            // A missing file reports 1601-01-01 as its write time, so only later timestamps mean
            // the file exists; otherwise an empty AdvoAll root is used.
            if (DateTime.Compare(_LastCommonConfigTimestamp, new DateTime(1601, 1, 1)) > 0)
            {
                using (var lFileStream = CConcurrentFile.ReadAllStream(_CommonConfigPath))
                {
                    lCommonConfig = CElementAdapter.LoadWithoutEscapingXmlAttributeValues(lFileStream);
                }
            }
            else
            {
                lCommonConfig = new XDocument(new XElement("AdvoAll"));
            }

            // A missing or unknown LogLevel attribute falls back to Error.
            if (!Enum.TryParse(lCommonConfig.Root.Attribute("LogLevel")?.Value, out enLogLevel lLogLevel))
                lLogLevel = enLogLevel.Error;
            CLog.LogLevel = lLogLevel;
            CLog.LocalConfigId = this.LocalConfigOverrideId;

            return lCommonConfig;
        }

        private XElement GetLocalConfigElement(XDocument CommonConfig)
        {
            // Every element named after the program contributes its LocalConfigs child; one
            // without it yields null, which Elements() skips.
            var lConfig = CommonConfig.Root.Elements(_ProgramName).Select(el => el.Element("LocalConfigs"));

            XElement lResult;
            if (lConfig is object && lConfig.Any())
            {
                XElement lEmptyHostConfig = null;
                foreach (var lLocalConfig in lConfig.Elements())
                {
                    // is a local override set?
                    if ((LocalConfigOverrideId ?? "") != "")
                    {
                        if (string.Equals(lLocalConfig.Attribute("Id")?.Value, LocalConfigOverrideId, StringComparison.OrdinalIgnoreCase))
                        {
                            return lLocalConfig;
                        }

                        continue;
                    }

                    // search in common config for a matching host name
                    if (string.Equals((lLocalConfig.Attribute("Computer")?.Value), CEnvironment.MachineName, StringComparison.OrdinalIgnoreCase))
                    {
                        // if yes, maybe the user name also matches?
                        if (string.Equals((lLocalConfig.Attribute("User")?.Value), CEnvironment.UserName, StringComparison.OrdinalIgnoreCase))
                        {
                            _LocalConfigOverrideId = lLocalConfig.Attribute("Id")?.Value;
                            return lLocalConfig;
                        }

                        // if not, search in common config for a host without user
                        if ((lLocalConfig.Attribute("User")?.Value ?? "") == "")
                        {
                            lEmptyHostConfig = lLocalConfig;
                        }
                    }
                }

                // Use it when we found a host with empty user
                lResult = lEmptyHostConfig;
                if (lEmptyHostConfig is object)
                    _LocalConfigOverrideId = lEmptyHostConfig.Attribute("Id")?.Value;
            }
            else
            {
                lResult = null;
            }

            return lResult;
        }

        private void WriteAliveStatus(bool IsAlive)
        {
            // The status file name is resolved only once, with the override id known at that
            // moment.
            if (!_StatusFileNameInitialized)
            {
                _StatusFileNameInitialized = true;
                _StatusFileName = _Bestand.GetStatusFQPN(_ProgramName, LocalConfigOverrideId);
            }

            try
            {
                if (IsAlive)
                    CConcurrentFile.WriteAllText(_StatusFileName, "1");
                else
                    CConcurrentFile.Delete(_StatusFileName);
            }
            catch (IOException ex) when (ex.HResult == _kNetworkPathNotFound)
            {
                throw;
            }
            catch (Exception ex)
            {
                CLog.LogError("", _Bestand, ex);
            }
        }

        private bool CheckCloseAction()
        {
            bool result = default;
            try
            {
                string[] lFileNames = new[] { _SpecificActionFQPN, _CommonActionFQPN };
                foreach (var lFileName in lFileNames)
                {
                    // Only a file whose whole content is "2" counts as a close request; the
                    // specific file is checked before the common one.
                    if (File.Exists(lFileName) && CConcurrentFile.ReadAllText(lFileName) == "2")
                    {
                        CLog.LogInfo("CloseSignal-UserRequest", _Bestand);
                        CloseSignalEvent?.Invoke(EnCloseReason.UserRequest);
                        result = true;
                        return result;
                    }
                }
            }
            catch (IOException ex) when (ex.HResult == _kNetworkPathNotFound)
            {
                throw;
            }
            catch (Exception ex)
            {
                CLog.LogError("", _Bestand, ex);
            }

            result = false;
            return result;
        }

        private void DeleteActionFiles()
        {
            string[] lFileNames = new[] { _SpecificActionFQPN, _CommonActionFQPN };
            foreach (var lFileName in lFileNames)
            {
                try
                {
                    if (File.Exists(lFileName))
                    {
                        CConcurrentFile.Delete(lFileName);
                    }
                }
                catch (Exception ex)
                {
                    CLog.LogError("", _Bestand, ex);
                }
            }
        }

        private bool CheckLockFile()
        {
            bool result = default;
            try
            {
                if (_Bestand.IsLocked())
                {
                    CLog.LogInfo("CloseSignal-SoftwareUpdate", _Bestand);
                    CloseSignalEvent?.Invoke(EnCloseReason.SoftwareUpdate);
                    result = true;
                    return result;
                }
            }
            catch (IOException ex) when (ex.HResult == _kNetworkPathNotFound)
            {
                throw;
            }
            catch (Exception ex)
            {
                CLog.LogError("", _Bestand, ex);
            }

            result = false;
            return result;
        }

        private void CheckIfConfigIsChanged()
        {
            if (!_WritingConfig)
            {
                if (DateTime.Compare(System.IO.File.GetLastWriteTimeUtc(_CommonConfigPath), _LastCommonConfigTimestamp) != 0)
                {
                    var lSettings = GetInnerXML(GetLocalConfigElement(ReloadCommonConfig()));
                    if (lSettings != (_LastSettings ?? ""))
                    {
                        _LastSettings = lSettings;
                        ConfigChangedEvent?.Invoke();
                    }
                }
            }
        }

        private bool _NetworkPathNotFoundErrorLogged;

        private void LogNetworkDriveErrors(bool ConnectionLost)
        {
            if (ConnectionLost)
            {
                if (!_NetworkPathNotFoundErrorLogged)
                {
                    CLog.LogError("Verbindung zu Netzlaufwerk verloren", _Bestand, null);
                    _NetworkPathNotFoundErrorLogged = true;
                }
            }
            else
            {
                // reconnect
                if (_NetworkPathNotFoundErrorLogged)
                {
                    CLog.LogError("Verbindung zu Netzlaufwerk wieder hergestellt", _Bestand, null);
                    _NetworkPathNotFoundErrorLogged = false;
                }
            }
        }

        private bool _StatusFileNameInitialized;

        private string _StatusFileName;

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            CLog.LogInfo("CloseSignal-SessionEnding " + e.Reason.ToString(), _Bestand);
            this.ExitProgram();
            CloseSignalEvent?.Invoke(EnCloseReason.SessionEnding);
        }

        #region SetConsoleCtrlHandler

        private delegate bool ConsoleEventHandler(EnConsoleCtrlType CtrlType);

        private readonly ConsoleEventHandler _ConsoleEventHandler;

        public enum EnConsoleCtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        private bool Console_Ctrl_Handler(EnConsoleCtrlType CtrlType)
        {
            switch (CtrlType)
            {
                case EnConsoleCtrlType.CTRL_CLOSE_EVENT:
                case EnConsoleCtrlType.CTRL_SHUTDOWN_EVENT:
                    {
                        CLog.LogInfo("CloseSignal-ConsoleHandler " + CtrlType.ToString(), _Bestand);
                        this.ExitProgram();
                        CloseSignalEvent?.Invoke(EnCloseReason.SessionEnding);
                        break;
                    }
            }

            // Returning false lets the next handler, by default process termination, still run.
            return false;
        }

        /// <summary>
        /// As in NativeMethods: with the stand-ins, kernel32 is the stand-in library next to the
        /// program, not in System32; its name is lower case because file names here are
        /// case-sensitive.
        /// </summary>
        [DllImport("kernel32", SetLastError = false, ExactSpelling = false)]
#if !STANDINS
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
#endif
        private static extern bool SetConsoleCtrlHandler(ConsoleEventHandler Handler, bool Add);

        #endregion

        /// <summary>
        /// Stops polling first so a tick cannot rewrite the alive status after it is deleted.
        /// </summary>
        private void ExitProgram()
        {
            _Timer?.Stop();
            this.DeleteActionFiles();
            this.WriteAliveStatus(false);
        }

        private bool _AlreadyLocked;

        private int _TickCount;

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Once a close signal has been raised it is not raised again, so subscribers get a
                // single SoftwareUpdate or UserRequest per connector.
                if (!_AlreadyLocked)
                {
                    _AlreadyLocked = CheckLockFile();
                }

                _TickCount += 1;
                // The status file, close action and config change run only every tenth tick, about
                // every 20 seconds with the 2 second interval, while the lock file is checked on
                // every tick; test mode runs everything each tick.
                if (_TickCount >= 10 | _TestMode)
                {
                    if (_CommonActionFQPN is null)
                    {
                        _LastSettings = this.ReadConfig();
                        _SpecificActionFQPN = _Bestand.GetActionFQPN(_ProgramName, this.LocalConfigOverrideId);
                        _CommonActionFQPN = _Bestand.GetActionFQPN(_ProgramName, CEnvironment.MachineName, "", this.LocalConfigOverrideId);
                    }

                    this.WriteAliveStatus(true);
                    if (!_AlreadyLocked)
                        _AlreadyLocked = CheckCloseAction();

                    if (!_AlreadyLocked)
                        this.CheckIfConfigIsChanged();

                    _TickCount = 0;
                }

                // Reaching this line means the tick touched the share without a network path
                // error, so a previously logged loss is reported as restored.
                this.LogNetworkDriveErrors(ConnectionLost: false);
            }
            catch (IOException ex) when (ex.HResult == _kNetworkPathNotFound)
            {
                this.LogNetworkDriveErrors(ConnectionLost: true);
            }
        }

        // remove prolog, so we can compare the content without timestamps
        private static string GetInnerXML(XElement Element)
        {
            string result;
            if (Element == null)
                result = string.Empty;
            else
            {
                var lReader = Element.CreateReader();
                lReader.MoveToContent();
                string lInnerXML = lReader.ReadInnerXml();
                if (!string.IsNullOrEmpty(lInnerXML)) lInnerXML = XElement.Parse(lInnerXML).ToString();

                result = lInnerXML;
            }

            return result;
        }

        #endregion
    }
}
