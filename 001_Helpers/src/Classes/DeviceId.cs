using System;
using System.IO;
using System.Text.RegularExpressions;
using NanoidDotNet;

namespace Helpers.Classes
{
    /// <summary>
    /// This machine's device id: read from the machine-wide data folder, else from the per-user
    /// fallback, else minted and stored once (see DeviceIdResolver). The value is cached for the
    /// life of the process.
    /// </summary>
    public static class DeviceId
    {
        private const string DeviceIdFileName = "device_id.txt";
        private const string MigrationFileName = "device_id.migration.txt";

        /// <summary>
        /// The ids NewDeviceId makes: 21 characters of the Nanoid URL-safe alphabet.
        /// </summary>
        private static readonly Regex ValidDeviceId = new Regex("^[A-Za-z0-9_-]{21}$");
        private static readonly Regex ValidLegacyHash = new Regex(@"^\S+$");

        private static readonly object Sync = new object();
        private static string _value;

        /// <summary>
        /// Throws DeviceIdStorageUnavailableException when the id can be neither read nor stored.
        /// </summary>
        public static string Value()
        {
            lock (Sync)
            {
                if (_value == null)
                {
                    // The folders are named like the per-user app data folder.
                    var appFolderName = Path.GetFileName(AppDirectories.AppData);
                    var machineFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appFolderName);
                    var userFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appFolderName);
                    var fileSystem = new DeviceIdFileSystem();

                    using (CrossProcessMintLock.Acquire())
                    {
                        _value = DeviceIdResolver.Resolve(
                            new FileDeviceIdStore(fileSystem, Path.Combine(machineFolder, DeviceIdFileName), true, ValidDeviceId),
                            new FileDeviceIdStore(fileSystem, Path.Combine(machineFolder, MigrationFileName), true, ValidLegacyHash),
                            new FileDeviceIdStore(fileSystem, Path.Combine(userFolder, DeviceIdFileName), false, ValidDeviceId),
                            new FileDeviceIdStore(fileSystem, Path.Combine(userFolder, MigrationFileName), false, ValidLegacyHash),
                            TryComputeLegacyFingerprint);
                    }
                }

                return _value;
            }
        }

        public static string NewDeviceId()
        {
            return Nanoid.Generate();
        }

        /// <summary>
        /// The legacy hardware hash came from WMI, which this library does not use, so there is no
        /// hash to record and the id is stored without a migration record.
        /// </summary>
        private static bool TryComputeLegacyFingerprint(out string hash)
        {
            hash = null;
            return false;
        }
    }
}
