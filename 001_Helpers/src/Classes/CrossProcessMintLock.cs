using Helpers.Classes;
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;

namespace Helpers.Classes
{
    /// <summary>
    /// Thrown when the device id store on this computer can be neither read nor written.
    /// </summary>
    public sealed class DeviceIdStorageUnavailableException : Exception
    {
        /// <summary>
        /// Thrown when a store read fails with an IO or access error, or when neither location
        /// accepts the minted id.
        /// </summary>
        public DeviceIdStorageUnavailableException() : base("The device id store on this computer is unavailable.")
        {
        }

        public DeviceIdStorageUnavailableException(Exception innerException) : base("The device id store on this computer is unavailable.", innerException)
        {
        }
    }

    /// <summary>
    /// Cross-process mutex around the mint decision, so two dslrBooth instances launched at the
    /// same time cannot each conclude there is no identity and mint a different one.
    /// </summary>
    /// <remarks>
    /// Acquisition degrades rather than throwing: if the mutex cannot be created or the wait
    /// times out, the caller still runs, unguarded.
    /// </remarks>
    internal sealed class CrossProcessMintLock : IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// A named mutex with no "Global\" prefix lives in the session namespace, so it only orders
        /// instances in the same session.
        /// </summary>
        private const string MutexName = @"dslrBooth.device_id.mint";

        private readonly Mutex _mutex;
        private readonly bool _held;

        private CrossProcessMintLock(Mutex mutex, bool held)
        {
            _mutex = mutex;
            _held = held;
        }

        /// <remarks>
        /// The wait times out after 30 seconds, so minting never hangs an instance that lost the race.
        /// </remarks>
        public static IDisposable Acquire()
        {
            var mutex = TryCreateMutex(MutexName);
            if (mutex == null)
            {
                Log.Error("Could not create the device id mint mutex; resolving the device id without a cross-process guard.");
                return new CrossProcessMintLock(null, false);
            }

            var held = false;
            try
            {
                held = mutex.WaitOne(TimeSpan.FromSeconds(30));
            }
            catch (AbandonedMutexException)
            {
                held = true;
            }

            // After a timeout the caller runs unguarded; the mutex is kept only so Dispose can
            // close the handle.
            if (!held)
            {
                Log.Error("Timed out waiting for the device id mint mutex; resolving the device id without it.");
            }

            return new CrossProcessMintLock(mutex, held);
        }

        private static Mutex TryCreateMutex(string name)
        {
            try
            {
                return new Mutex(false, name);
            }
            catch (Exception ex)
            {
                Log.Warn($"Could not create the mutex '{name}'", ex);
                return null;
            }
        }

        /// <summary>
        /// Only a held mutex is released; releasing one this thread does not own throws
        /// ApplicationException, which is swallowed.
        /// </summary>
        public void Dispose()
        {
            if (_mutex == null)
            {
                return;
            }

            if (_held)
            {
                try
                {
                    _mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
            }

            _mutex.Dispose();
        }
    }
}
