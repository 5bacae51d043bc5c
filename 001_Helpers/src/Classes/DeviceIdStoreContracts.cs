using System.Security.AccessControl;
using System.Security.Principal;
using log4net;

namespace Helpers.Classes;

/// <summary>
/// Abstracts the filesystem operations the device ID storage needs.
/// </summary>
internal interface IDeviceIdFileSystem
{
    bool FileExists(string path);
    string ReadAllText(string path);
    /// <summary>
    /// The flag decides whether ordinary users also get modify access to the new directory.
    /// </summary>
    void CreateDirectory(string path, bool grantUsersModifyAccess);
    void WriteFileAtomically(string path, string contents);
    void DeleteFile(string path);
}

/// <summary>
/// Why a read attempt did or did not produce a usable device ID.
/// </summary>
internal enum DeviceIdReadOutcome
{
    /// <summary>A usable device ID was read.</summary>
    Found,

    /// <summary>No file was present.</summary>
    Missing,

    /// <summary>A file existed but could not yield a usable ID.</summary>
    ExistedButCouldNotBeUsed
}

internal interface IDeviceIdStore
{
    /// <summary>
    /// Returns the ID only when outcome is Found; the outcome separates a missing file from an
    /// unusable one.
    /// </summary>
    string TryRead(out DeviceIdReadOutcome outcome);

    /// <summary>
    /// Returns false on failure rather than throwing.
    /// </summary>
    bool TryWrite(string value);

    bool TryDelete();
}

/// <summary>
/// Reports through the out hash; the return value tells whether the probe succeeded.
/// </summary>
internal delegate bool LegacyFingerprintProbe(out string hash);
