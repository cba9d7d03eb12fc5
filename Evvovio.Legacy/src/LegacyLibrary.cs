/*
 * Static access point that builds the shared legacy services in its static constructor, all around
 * one DriveMapper. The registry reader and config are built eagerly, so registry values for the
 * ini and features paths apply before any caller code runs. The ini reader, file operation and
 * taskbar grouping are created lazily. SetIni and SetFeaturesPath may override the paths only
 * until the ini reader or file operation exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Evvovio.Legacy.File;
using Evvovio.Legacy.Settings;
using Evvovio.Legacy.Taskbar;
using Serilog;

namespace Evvovio.Legacy
{
    [ComVisible(false)]
    public static class LegacyLibrary
    {
        /// <summary>
        /// Interner DriveMapper (in internal Namespace)
        /// </summary>
        private static readonly DriveMapper BackingDriveMapper;
        private static readonly Lazy<IFileOperation> BackingFileOperation;
        private static readonly Lazy<EvvovioIni> BackingEvvovioIni;
        private static readonly Lazy<TaskbarGrouping> BackingTaskbarGrouping;
        private static readonly EvvovioRegistry BackingEvvovioRegistry;
        private static readonly EvvovioConfig BackingEvvovioConfig;

        static LegacyLibrary()
        {
            // Created first because every other service receives this instance.
            BackingDriveMapper = new DriveMapper(null, null);
            BackingFileOperation = new Lazy<IFileOperation>(InitFileOperation);
            BackingEvvovioIni = new Lazy<EvvovioIni>(
                () =>
                    {
                        return new EvvovioIni(BackingDriveMapper);
                    });
            BackingTaskbarGrouping = new Lazy<TaskbarGrouping>(
                () =>
                    {
                        return new TaskbarGrouping();
                    });

            // Its constructor may set IniPath and FeaturesPath on the drive mapper from the
            // current user's registry, so later SetIni or SetFeaturesPath calls override those
            // values.
            BackingEvvovioRegistry = new EvvovioRegistry(BackingDriveMapper);
            BackingEvvovioConfig = new EvvovioConfig(BackingDriveMapper);
            // Taken directly from the provider for the current culture's ANSI code page.
            // Registering the provider afterwards also makes code pages available through
            // Encoding.GetEncoding.
            SystemEncoding = CodePagesEncodingProvider.Instance.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // An empty or missing registry value falls back to "SB" as the name given to TempFile.
            var sb = BackingEvvovioRegistry.Sachbearbeiter;
            if (string.IsNullOrEmpty(sb))
            {
                sb = "SB";
            }

            TempFile = new TempFile(BackingDriveMapper, sb);
        }

        public static ITempFile TempFile { get; }

        public static IFileOperation FileOperation => BackingFileOperation.Value;

        public static IEvvovioRegistry EvvovioRegistry => BackingEvvovioRegistry;

        public static IEvvovioIni EvvovioIni => BackingEvvovioIni.Value;

        public static IEvvovioConfig EvvovioConfig => BackingEvvovioConfig;

        public static Encoding SystemEncoding { get; }

        public static IDriveMapper DriveMapper => BackingDriveMapper;

        public static ITaskbarGrouping TaskbarGrouping => BackingTaskbarGrouping.Value;

        /// <summary>
        /// Unlike the path setters this has no guard, so the mapping changes for every service
        /// sharing the mapper from the next call on.
        /// </summary>
        public static void InitializeDriveMapper(string drive, string unc)
        {
            BackingDriveMapper.PartToReplace = drive;
            BackingDriveMapper.PartToReplaceWith = unc;
        }

        public static void SetIni(string iniPath)
        {
            // Once either lazy value exists it may already have used the current paths, so
            // changing them now throws.
            if (BackingEvvovioIni.IsValueCreated || BackingFileOperation.IsValueCreated)
            {
                throw new InvalidOperationException(
                    "Ungültiger Zustand, EvvovioIni und FileOperation dürfen noch nicht existieren");
            }

            BackingDriveMapper.IniPath = iniPath;
        }

        public static void SetFeaturesPath(string featuresPath)
        {
            if (BackingEvvovioIni.IsValueCreated || BackingFileOperation.IsValueCreated)
            {
                throw new InvalidOperationException(
                    "Ungültiger Zustand, EvvovioIni und FileOperation dürfen noch nicht existieren");
            }

            BackingDriveMapper.FeaturesPath = featuresPath;
        }

        private static IFileOperation InitFileOperation()
        {
            // Runs on first FileOperation access. It reads EvvovioIni, which creates that lazy
            // value too, so SetIni fails from then on.
            var result = new FileOperation(DriveMapper);
            if (!string.IsNullOrEmpty(EvvovioRegistry.IniDirectory))
            {
                // An Erv subfolder of the ini directory is excluded from file operations.
                result.DirectoryBlackList.Add(Path.Combine(EvvovioRegistry.IniDirectory, "Erv"));
            }

            if (!string.IsNullOrEmpty(EvvovioRegistry.IniPath))
            {
                // The directory under key WWDokumente in section Benutzer Default, already mapped
                // by ReadValue, is excluded when non-empty.
                var stammdatenVerzeichnis = EvvovioIni.ReadValue("WWDokumente", "Benutzer Default");
                if (!string.IsNullOrEmpty(stammdatenVerzeichnis))
                {
                    result.DirectoryBlackList.Add(stammdatenVerzeichnis);
                }
            }

            result.FileBlackList.Add("Evvovio3.exe");
            result.FileBlackList.Add("Evvovio.ini");
            return result;
        }
    }
}
