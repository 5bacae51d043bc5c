using System;

namespace Helpers.Classes
{
    public static class ProcessUtility
    {
        /// <summary>
        /// True on Windows 10, Windows 11 and later; false on older Windows and other systems.
        /// </summary>
        public static bool IsWindows10OrHigher()
        {
            return OperatingSystem.IsWindowsVersionAtLeast(10);
        }
    }
}
