using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Helpers.Classes
{
    /// <summary>
    /// Keeps one value (the device id or the legacy hardware hash) in a text file.
    /// </summary>
    internal sealed class FileDeviceIdStore : IDeviceIdStore
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        private readonly IDeviceIdFileSystem _fileSystem;
        private readonly string _filePath;
        private readonly bool _grantUsersModifyAccess;
        private readonly Regex _validValue;

        /// <param name="grantUsersModifyAccess">True for the machine-wide folder, which every user must be able to write.</param>
        /// <param name="validValue">What a usable stored value looks like; other content reads as ExistedButCouldNotBeUsed.</param>
        public FileDeviceIdStore(IDeviceIdFileSystem fileSystem, string filePath, bool grantUsersModifyAccess, Regex validValue)
        {
            _fileSystem = fileSystem;
            _filePath = filePath;
            _grantUsersModifyAccess = grantUsersModifyAccess;
            _validValue = validValue;
        }

        /// <summary>
        /// IO and access errors are thrown to the caller (DeviceIdResolver turns them into
        /// DeviceIdStorageUnavailableException).
        /// </summary>
        public string TryRead(out DeviceIdReadOutcome outcome)
        {
            if (!_fileSystem.FileExists(_filePath))
            {
                outcome = DeviceIdReadOutcome.Missing;
                return null;
            }

            var value = _fileSystem.ReadAllText(_filePath).Trim();
            if (!_validValue.IsMatch(value))
            {
                Log.Error($"The stored value in {_filePath} is not usable.");
                outcome = DeviceIdReadOutcome.ExistedButCouldNotBeUsed;
                return null;
            }

            outcome = DeviceIdReadOutcome.Found;
            return value;
        }

        public bool TryWrite(string value)
        {
            try
            {
                _fileSystem.CreateDirectory(Path.GetDirectoryName(_filePath), _grantUsersModifyAccess);
                _fileSystem.WriteFileAtomically(_filePath, value);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn($"Could not write {_filePath}", ex);
                return false;
            }
        }

        public bool TryDelete()
        {
            try
            {
                if (_fileSystem.FileExists(_filePath))
                {
                    _fileSystem.DeleteFile(_filePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn($"Could not delete {_filePath}", ex);
                return false;
            }
        }
    }
}
