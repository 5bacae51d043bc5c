/*
 * Tests device id resolution by calling the internal resolver through reflection with five
 * arguments: an id store and a migration-record store in each of two locations, plus a delegate
 * that yields a fixed legacy hash or none. Each store checks stored text against a regex read from
 * a static field of DeviceId. Every test instance gets its own temp root, so locations never
 * collide, and a file placed where a location's folder should be makes that location unwritable.
 * The last test orders two threads with events to show that the mint lock blocks a second holder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Helpers.Classes;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Device id resolution as DeviceId.Value joins it: DeviceIdResolver over four FileDeviceIdStore
    /// files with DeviceId's own validity rules, under CrossProcessMintLock. Those types are internal,
    /// so they are reached by reflection; the stores point at temp folders (DeviceId.Value itself
    /// writes to the machine-wide data folder, so it is not called here).
    /// </summary>
    public class DeviceIdTests : IDisposable
    {
        /// <summary>
        /// Runs once per test instance; the GUID in "N" format adds 32 hex digits, so parallel
        /// tests get separate roots.
        /// </summary>
        private readonly string _root = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "helpers-deviceid-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The recursive delete also removes the files that tests put in place of folders.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        private static readonly Assembly Lib = typeof(DeviceId).Assembly;
        /// <summary>
        /// Covers public and non-public, static and instance members, so internal constructors,
        /// fields and methods are all found with one set of flags.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>
        /// Only paths: nothing here creates the folder or its two files.
        /// </summary>
        private sealed class Location
        {
            public string Dir;
            public string IdFile => Path.Combine(Dir, "device_id.txt");
            public string MigrationFile => Path.Combine(Dir, "device_id.migration.txt");
        }

        /// <summary>
        /// TryCompute's signature must match LegacyFingerprintProbe, or CreateDelegate throws; it
        /// reports success only when Hash is not null.
        /// </summary>
        private sealed class Probe
        {
            public string Hash;
            public bool TryCompute(out string hash) { hash = Hash; return Hash != null; }
        }

        private Location NewLocation(string name) => new Location { Dir = Path.Combine(_root, name) };

        /// <summary>
        /// Reads the regex from the named static field of DeviceId, creates DeviceIdFileSystem
        /// through its non-public parameterless constructor, then passes (fileSystem, path,
        /// machineWide, regex) to FileDeviceIdStore in that order.
        /// </summary>
        private static object Store(string path, bool machineWide, string regexField)
        {
            var regex = (Regex)typeof(DeviceId).GetField(regexField, Any).GetValue(null);
            var fileSystem = Activator.CreateInstance(Lib.GetType("Helpers.Classes.DeviceIdFileSystem"), true);
            return Activator.CreateInstance(Lib.GetType("Helpers.Classes.FileDeviceIdStore"), Any, null,
                new[] { fileSystem, path, machineWide, regex }, null);
        }

        /// <summary>
        /// The argument order is primary id, primary migration, fallback id, fallback migration,
        /// probe. Id files are checked with ValidDeviceId and migration files with ValidLegacyHash;
        /// only the primary stores are marked machine-wide.
        /// </summary>
        private static string Resolve(Location primary, Location fallback, string legacyHash = null)
        {
            var probe = Delegate.CreateDelegate(Lib.GetType("Helpers.Classes.LegacyFingerprintProbe"),
                new Probe { Hash = legacyHash }, nameof(Probe.TryCompute));
            try
            {
                // Resolve is static, so it is invoked with a null target.
                return (string)Lib.GetType("Helpers.Classes.DeviceIdResolver").GetMethod("Resolve", Any).Invoke(null, new[]
                {
                    Store(primary.IdFile, true, "ValidDeviceId"),
                    Store(primary.MigrationFile, true, "ValidLegacyHash"),
                    Store(fallback.IdFile, false, "ValidDeviceId"),
                    Store(fallback.MigrationFile, false, "ValidLegacyHash"),
                    probe
                });
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so that Assert.Throws sees the resolver's own
                // exception type.
                throw ex.InnerException;
            }
        }

        [Fact]
        public void MintedIdIsStoredInThePrimaryStoreAndResolvedAgainUnchanged()
        {
            var primary = NewLocation("machine");
            var fallback = NewLocation("user");

            var first = Resolve(primary, fallback);
            // The second call must read the stored id rather than mint a new one.
            var second = Resolve(primary, fallback);

            // Exactly 21 characters from letters, digits, underscore and hyphen.
            Assert.Matches("^[A-Za-z0-9_-]{21}$", first);
            Assert.Equal(first, second);
            // Exact equality means the id is written with no trailing newline.
            Assert.Equal(first, File.ReadAllText(primary.IdFile));
            // The fallback is left untouched when the primary write succeeds.
            Assert.False(File.Exists(fallback.IdFile));
            // No legacy hash could be read, so no migration record is written.
            Assert.False(File.Exists(primary.MigrationFile));
        }

        [Fact]
        public void UnwritablePrimaryStoreSendsTheIdAndItsMigrationRecordToTheFallback()
        {
            var primary = NewLocation("machine");
            var fallback = NewLocation("user");
            // A file where the primary folder should be makes every primary write fail.
            File.WriteAllText(primary.Dir, "not a folder");

            // The same hash on both calls; the second call must find the id in the fallback and
            // return it rather than mint a new one.
            var first = Resolve(primary, fallback, legacyHash: "legacy-hash-123");
            var second = Resolve(primary, fallback, legacyHash: "legacy-hash-123");

            Assert.Equal(first, second);
            Assert.Equal(first, File.ReadAllText(fallback.IdFile));
            // The migration record holds the legacy hash as the probe returned it.
            Assert.Equal("legacy-hash-123", File.ReadAllText(fallback.MigrationFile));
        }

        [Theory]
        [InlineData("short")]
        public void InvalidStoredPrimaryValueGivesWayToTheFallbackOrIsReplaced(string invalid)
        {
            var primary = NewLocation("machine");
            var fallback = NewLocation("user");
            Directory.CreateDirectory(primary.Dir);
            File.WriteAllText(primary.IdFile, invalid);
            Directory.CreateDirectory(fallback.Dir);
            // A freshly minted id, so the fallback holds a value that passes validation.
            var fallbackId = DeviceId.NewDeviceId();
            File.WriteAllText(fallback.IdFile, fallbackId + "\n");

            // The stored value is trimmed before it is checked.
            Assert.Equal(fallbackId, Resolve(primary, fallback));

            // With the fallback gone, only the invalid primary value remains, so the resolver has
            // to mint a new id and overwrite the primary file.
            File.Delete(fallback.IdFile);
            var minted = Resolve(primary, fallback);
            Assert.NotEqual(invalid, minted);
            Assert.Equal(minted, File.ReadAllText(primary.IdFile));
        }

        [Fact]
        public void NoWritableLocationThrowsStorageUnavailable()
        {
            var primary = NewLocation("machine");
            var fallback = NewLocation("user");
            // Both locations are blocked, so no store can be written.
            File.WriteAllText(primary.Dir, "x");
            File.WriteAllText(fallback.Dir, "x");

            Assert.Throws<DeviceIdStorageUnavailableException>(() => Resolve(primary, fallback));
        }

        [Fact]
        public void MintLockMakesASecondCallerWaitUntilTheFirstReleases()
        {
            // Acquire is static and takes no arguments; the lock is held until the returned object
            // is disposed.
            var acquire = Lib.GetType("Helpers.Classes.CrossProcessMintLock").GetMethod("Acquire", Any);
            using var firstHeld = new ManualResetEventSlim();
            using var releaseFirst = new ManualResetEventSlim();
            using var secondHeld = new ManualResetEventSlim();

            var first = new Thread(() =>
            {
                using ((IDisposable)acquire.Invoke(null, null))
                {
                    firstHeld.Set();
                    releaseFirst.Wait();
                }
            });
            var second = new Thread(() =>
            {
                using ((IDisposable)acquire.Invoke(null, null))
                {
                    secondHeld.Set();
                }
            });

            first.Start();
            // Bounded waits make a broken lock fail the test instead of hanging it.
            Assert.True(firstHeld.Wait(TimeSpan.FromSeconds(10)));
            second.Start();
            // The second thread must still be blocked after 500 ms, because the first thread holds
            // the lock until releaseFirst is set.
            Assert.False(secondHeld.Wait(TimeSpan.FromMilliseconds(500)));
            releaseFirst.Set();
            // Releasing the first thread must let the second thread acquire the lock.
            Assert.True(secondHeld.Wait(TimeSpan.FromSeconds(10)));
            first.Join();
            second.Join();
        }
    }
}
