using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Helpers.Classes
{
    /// <summary>
    /// The real file system behind the device id stores.
    /// </summary>
    internal sealed class DeviceIdFileSystem : IDeviceIdFileSystem
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// On Windows, grantUsersModifyAccess gives the built-in Users group modify access to the
        /// directory and everything in it, so every account on the machine can use the same id.
        /// </summary>
        public void CreateDirectory(string path, bool grantUsersModifyAccess)
        {
            var directory = Directory.CreateDirectory(path);

            if (grantUsersModifyAccess && System.OperatingSystem.IsWindows())
            {
                var security = directory.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                directory.SetAccessControl(security);
            }
        }

        public void WriteFileAtomically(string path, string contents)
        {
            DirectoryUtility.WriteFileAutomically(path, contents);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
