using System.Diagnostics;

namespace CameraControl.Core;

/// <summary>
/// Stops vendor utilities that lock USB PTP interfaces before SDK enumeration.
/// Covers EOS Utility / EOS Webcam Utility, Nikon companion utilities and Sony Imaging Edge Remote (<c>Remote.exe</c>).
/// </summary>
public static class PtpConflictResolver
{
    private static readonly HashSet<string> ExactCompetingProcessNames = new(StringComparer.OrdinalIgnoreCase)
    {
        // Canon EOS Utility
        "EOS Utility",
        "EOS Utility 2",
        "EOS Utility 3",
        "EOSUTILITY",
        "EU2Launcher",
        "EU3Launcher",
        "EOSUPNPSV",
        "EOSWebcamUtility",
        "EOSWebcamUtilityPro",
        "EOSWebcamService",
        "CameraWindow",
        "CameraWindowMC",
        "CameraWindowDVC",
        "CWLauncher",

        // Nikon companion utilities
        "NikonTransfer2",
        "CameraControlPro2",
        "NKMonitor",
        "NXTether",
    };

    /// <summary>
    /// Matching ignores case, surrounding whitespace and one trailing ".exe", e.g. " EOSUTILITY.exe
    /// " matches.
    /// </summary>
    public static bool IsCompetingProcessName(string processName, Func<string?>? metadataProvider = null)
    {
        if (string.IsNullOrWhiteSpace(processName))
        {
            return false;
        }

        var normalized = processName.Trim();
        if (normalized.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            normalized = normalized[..^4];
        }

        if (ExactCompetingProcessNames.Contains(normalized))
        {
            return true;
        }

        // Prefix rules catch versioned or variant utility names not listed exactly.
        if (normalized.StartsWith("EOS Utility", StringComparison.OrdinalIgnoreCase) ||
            normalized.StartsWith("EOSWebcam", StringComparison.OrdinalIgnoreCase) ||
            normalized.StartsWith("CameraWindow", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // "Remote" is too generic to kill by name alone; it matches only when metadata mentions
        // Sony or Imaging Edge, and never without a metadata provider.
        if (string.Equals(normalized, "Remote", StringComparison.OrdinalIgnoreCase))
        {
            // Sony Imaging Edge Remote — stopping it is safe and fixes "I/O Error" when PTP interface is locked.
            var meta = metadataProvider?.Invoke();
            if (!string.IsNullOrWhiteSpace(meta) &&
                (meta.IndexOf("Sony", StringComparison.OrdinalIgnoreCase) >= 0 ||
                 meta.IndexOf("Imaging Edge", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reading MainModule can throw for protected or other-bitness processes; null then means no
    /// metadata and the "Remote" rule does not match.
    /// </summary>
    private static string? TryGetProcessMetadata(Process proc)
    {
        try
        {
            var path = proc.MainModule?.FileName;
            var company = proc.MainModule?.FileVersionInfo?.CompanyName;
            var product = proc.MainModule?.FileVersionInfo?.ProductName;
            return $"{path} {company} {product}".Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Kills competing camera utility processes if present. Safe to call repeatedly before enumeration.
    /// </summary>
    public static IReadOnlyList<string> ReleaseCompetingProcesses(int waitMsAfterKill = 300)
    {
        var stopped = new List<string>();
        var selfPid = Process.GetCurrentProcess().Id;

        Process[] processes;
        try
        {
            processes = Process.GetProcesses();
        }
        catch
        {
            return stopped;
        }

        foreach (var proc in processes)
        {
            try
            {
                // Never terminates the current process, even if its own name matches.
                if (proc.Id == selfPid)
                {
                    continue;
                }

                var pid = 0;
                var name = proc.ProcessName;
                // Metadata is fetched lazily, so module inspection only happens for processes
                // named "Remote".
                var shouldKill = IsCompetingProcessName(name, () => TryGetProcessMetadata(proc));

                if (!shouldKill)
                {
                    continue;
                }

                pid = proc.Id;
                // .NET Framework has no tree kill: only the process itself is stopped.
                proc.Kill();
                try
                {
                    proc.WaitForExit(1500);
                }
                catch
                {
                    // Access or timeout — still attempted the terminate above.
                }

                // Added only after Kill returns without throwing; a failed kill is skipped
                // silently.
                stopped.Add($"{name} (PID {pid})");
            }
            catch
            {
                // Ignore inaccessible/Denied processes.
            }
            finally
            {
                try
                {
                    proc.Dispose();
                }
                catch
                {
                    // Ignore
                }
            }
        }

        if (stopped.Count > 0)
        {
            var summary = string.Join(", ", stopped);
            try
            {
                CameraControl.Devices.BaseCameraDevice.Log.Info(
                    $"[PtpConflictResolver] Stopped competing camera utilities locking USB PTP: {summary}");
            }
            catch
            {
                // Logging is best-effort.
            }

            // Also write to stderr so IPC hosts capture it if logging is headless.
            Console.Error.WriteLine($"[PtpConflictResolver] Stopped competing camera utilities: {summary}");

            // Extra pause is applied once, only if something was stopped, to give the OS time to
            // release the device.
            if (waitMsAfterKill > 0)
            {
                System.Threading.Thread.Sleep(waitMsAfterKill);
            }
        }

        return stopped;
    }
}
