using Helpers.Classes;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Helpers.Classes
{
    /// <summary>
    /// Resolves this machine's <see cref="DeviceId"/> value.
    /// <para>
    /// An existing id is read from the primary store first and from the per-user fallback second.
    /// When neither holds one, a new id is minted and written, together with the legacy hardware
    /// hash when it can be read, into the primary store or, failing that, into the fallback.
    /// </para>
    /// </summary>
    internal static class DeviceIdResolver
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        /// <param name="store">The primary store for the device id.</param>
        /// <param name="migrationStore">The primary store for the legacy hardware hash.</param>
        /// <param name="fallbackStore">The per-user fallback store for the device id.</param>
        /// <param name="fallbackMigrationStore">The per-user fallback store for the legacy hardware hash.</param>
        /// <param name="tryComputeLegacyFingerprint">Computes the legacy hardware hash.</param>
        public static string Resolve(
            IDeviceIdStore store,
            IDeviceIdStore migrationStore,
            IDeviceIdStore fallbackStore,
            IDeviceIdStore fallbackMigrationStore,
            LegacyFingerprintProbe tryComputeLegacyFingerprint)
        {
            // Any IO or access failure here aborts the whole resolve with
            // DeviceIdStorageUnavailableException, so the fallback store is never consulted when
            // the primary store cannot be reached at all.
            var primaryRead = ReadOrThrow(store);
            if (!string.IsNullOrEmpty(primaryRead.Value))
            {
                return primaryRead.Value;
            }

            // The fallback is read only when the primary holds no usable value, so an id in the
            // primary always wins over one in the fallback.
            var fallbackRead = ReadOrThrow(fallbackStore);
            if (!string.IsNullOrEmpty(fallbackRead.Value))
            {
                return fallbackRead.Value;
            }

            // Both reads came back empty here; these branches only log that an earlier id is being
            // replaced, and minting goes ahead either way.
            if (primaryRead.Outcome == DeviceIdReadOutcome.ExistedButCouldNotBeUsed)
            {
                Log.Error("This machine already had a device id, but it could not be used (see the read error above) - most likely a disk image restore or an in-place Windows reset invalidated the machine's encryption key. Minting a replacement; this machine may show as an additional device until support merges it.");
            }
            else if (fallbackRead.Outcome == DeviceIdReadOutcome.ExistedButCouldNotBeUsed)
            {
                Log.Error("This machine already had a per-user fallback device id, but it could not be used (see the read error above). Minting a replacement; this machine may show as an additional device until support merges it.");
            }

            // A missing legacy hash does not stop minting; the id is written without a migration
            // record.
            if (!tryComputeLegacyFingerprint(out var legacyHash))
            {
                Log.Warn("The legacy hardware hash could not be read (WMI unavailable); minting a device id with no migration record. This machine may show as an additional device until support merges it.");
                legacyHash = null;
            }

            // Both write attempts below use this same id, so a failed primary write never leads to
            // a second, different id.
            var newId = DeviceId.NewDeviceId();
            var oldDeviceId = string.IsNullOrEmpty(legacyHash) ? "(none - the legacy hash was blank or could not be read)" : legacyHash;
            Log.Info($"Minting a device id for this machine. Recording the legacy hardware hash for a one-time server-side migration: oldDeviceId={oldDeviceId}");

            // The id and its migration record go into the same location: the primary store first,
            // the per-user fallback second.
            var minted = TryWriteMintedIdentity(store, migrationStore, legacyHash, newId)
                ? newId
                : TryWriteMintedIdentity(fallbackStore, fallbackMigrationStore, legacyHash, newId)
                    ? newId
                    : null;
            // Reached only when neither location accepted both writes, so the caller never gets an
            // id that was not stored.
            return minted
                ?? throw new DeviceIdStorageUnavailableException();
        }

        /// <returns>The stored value (null when absent) and how a failed read resolved.</returns>
        private static DeviceIdReadResult ReadOrThrow(IDeviceIdStore store)
        {
            try
            {
                return new DeviceIdReadResult(store.TryRead(out var outcome), outcome);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                throw new DeviceIdStorageUnavailableException(ex);
            }
        }

        /// <summary>
        /// Pairs the value read with the read outcome, so Resolve can tell an empty store apart
        /// from one whose stored id was unusable.
        /// </summary>
        private readonly struct DeviceIdReadResult
        {
            public DeviceIdReadResult(string value, DeviceIdReadOutcome outcome)
            {
                Value = value;
                Outcome = outcome;
            }

            public string Value { get; }

            public DeviceIdReadOutcome Outcome { get; }
        }

        /// <summary>
        /// The migration record is written before the id, so an id never sits in a location whose
        /// migration write failed. With a null or empty hash only the id is written.
        /// </summary>
        private static bool TryWriteMintedIdentity(IDeviceIdStore idStore, IDeviceIdStore migrationStore, string legacyHash, string newDeviceId)
        {
            // A failed migration write returns false without touching idStore, which sends Resolve
            // on to the fallback location.
            if (!string.IsNullOrEmpty(legacyHash) && !migrationStore.TryWrite(legacyHash))
            {
                return false;
            }

            return idStore.TryWrite(newDeviceId);
        }
    }
}
