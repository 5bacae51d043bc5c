using System;
using System.IO;
using Helpers.Classes;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// The Google fonts cache on disk (no network): lookups, the render path of a cached font and the
    /// least-recently-used eviction. The cache folder is under the per-user data folder, which the
    /// test sandbox points at a temp folder.
    /// </summary>
    public class GoogleFontsTests
    {
        private static readonly GoogleFontManager Fonts = GoogleFontManager.Shared;

        private static string PutFontInCache(string folderName, long length, DateTime lastAccessUtc)
        {
            var dir = Path.Combine(Fonts.CacheDir, folderName);
            Directory.CreateDirectory(dir);
            var ttf = Path.Combine(dir, folderName + ".ttf");
            using (var stream = File.Create(ttf))
            {
                stream.SetLength(length); // sparse: the size counts, no data is written
            }
            File.SetLastAccessTimeUtc(ttf, lastAccessUtc);
            return ttf;
        }

        [Fact]
        public void CachedFontIsFoundUnderItsSanitizedNameAndGivesAFileRenderPath()
        {
            var name = "Test/Font " + Guid.NewGuid().ToString("N");
            var folder = name.Replace('/', '_');
            Assert.StartsWith(Path.GetTempPath(), Fonts.CacheDir);
            Assert.Null(Fonts.GetCachedFontLocalPath(name));
            Assert.Null(Fonts.CreateFontEntryFromCache(name));

            var ttf = PutFontInCache(folder, 10, DateTime.UtcNow.AddDays(-3));

            Assert.Equal(ttf, Fonts.GetCachedFontLocalPath(name));
            // A hit refreshes the access time, which keeps the font from eviction.
            Assert.True(File.GetLastAccessTimeUtc(ttf) > DateTime.UtcNow.AddMinutes(-1));

            var entry = Fonts.CreateFontEntryFromCache(name);
            Assert.True(entry.IsGoogleFont && !entry.IsWindowsFont && !entry.IsGoogleFontMissing);
            Assert.Equal(name, entry.FontName);
            // The file is no real font, so its family name falls back to Arial.
            Assert.Equal($"file:///{Path.Combine(Fonts.CacheDir, folder)}/#{GoogleFontManager.GenericFontFamilyToRender}",
                entry.FontFamilyToRender);
        }

        [Fact]
        public void CleanupEvictsLeastRecentlyUsedFontsUntilTheCacheFitsIn100MB()
        {
            const long size = 40L * 1024 * 1024;
            var id = Guid.NewGuid().ToString("N");
            var old = PutFontInCache("Old" + id, size, DateTime.UtcNow.AddDays(-30));
            var older = PutFontInCache("Older" + id, size, DateTime.UtcNow.AddDays(-40));
            var recent = PutFontInCache("Recent" + id, size, DateTime.UtcNow.AddDays(-1));
            try
            {
                // Looking up the oldest one makes it the most recently used.
                Assert.NotNull(Fonts.GetCachedFontLocalPath("Older" + id));

                Fonts.CleanupCache();

                Assert.False(File.Exists(old));
                Assert.False(Directory.Exists(Path.GetDirectoryName(old)));
                Assert.True(File.Exists(older));
                Assert.True(File.Exists(recent));
                Assert.True(Directory.Exists(Fonts.CacheDir));

                // Under the limit nothing more goes.
                Fonts.CleanupCache();
                Assert.True(File.Exists(older) && File.Exists(recent));
            }
            finally
            {
                foreach (var f in new[] { old, older, recent })
                {
                    if (Directory.Exists(Path.GetDirectoryName(f))) Directory.Delete(Path.GetDirectoryName(f), true);
                }
            }
        }
    }
}
