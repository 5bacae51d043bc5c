/*
 * Downloads Google Fonts as TTF files into a per-font folder under a local cache and turns them
 * into font entries WPF can render. EnsureFontCached reuses a cached file or finds its URL in the
 * Google Fonts CSS response and downloads it. GetInternalFontName reads the family name stored in
 * the file, and GetFontFamilyToRender joins folder and family into a WPF font URI. Each read
 * touches the file's last-access time, which CleanupCache uses to evict the least recently used
 * fonts once the cache exceeds 100 MB.
 */
using System;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Media;
using log4net;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    public class GoogleFontManager
    {
        /// <summary>
        /// Single shared instance, created lazily on first use; the constructor is private.
        /// </summary>
        public static GoogleFontManager Shared => _instance.Value;

        public const string GenericFontFamilyToRender = "Arial";

        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Lazy<GoogleFontManager> _instance = new Lazy<GoogleFontManager>(() => new GoogleFontManager());
        /// <summary>
        /// One static client serves every request; pooled connections are recycled every 15
        /// minutes, so long-running processes pick up DNS changes.
        /// </summary>
        private static readonly HttpClient _httpClient = CreateHttpClient();
        private readonly string _cacheDir;

        private static HttpClient CreateHttpClient()
        {
            var client = new HttpClient(new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(15),
            });
            client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/4.0");
            return client;
        }

        private GoogleFontManager()
        {
            _cacheDir = AppDirectories.GoogleFontsCacheDirectory;
        }

        public string CacheDir => _cacheDir;

        private (string fontDir, string ttfPath) GetFontPaths(string fontName)
        {
            // The same sanitized name is used for both folder and file, e.g. "A/B" maps to folder
            // A_B holding A_B.ttf.
            string sanitized = SanitizeFileName(fontName);
            string fontDir = System.IO.Path.Combine(_cacheDir, sanitized);
            string ttfPath = System.IO.Path.Combine(fontDir, $"{sanitized}.ttf");
            return (fontDir, ttfPath);
        }

        public async Task<string> EnsureFontCached(string fontName)
        {
            var (fontDir, ttfPath) = GetFontPaths(fontName);

            if (File.Exists(ttfPath))
            {
                // Touching the access time marks the font as recently used, so CleanupCache evicts
                // it after older fonts.
                File.SetLastAccessTimeUtc(ttfPath, DateTime.UtcNow);
                return ttfPath;
            }

            string ttfUrl = await GetGoogleFontTTFUrl(fontName);
            // A CSS response with no .ttf link throws FontException; HTTP failures from either
            // request also reach the caller.
            if (ttfUrl == null)
                throw new FontException($"Could not resolve TTF URL for '{fontName}'");

            DirectoryUtility.CreateDirectoryAndMakeSureItExists(fontDir);

            byte[] ttfBytes = await _httpClient.GetByteArrayAsync(ttfUrl);
            
            await File.WriteAllBytesAsync(ttfPath, ttfBytes);

            return ttfPath;
        }

        public static string GetInternalFontName(string ttfPath)
        {
            try
            {
                using var pfc = new PrivateFontCollection();
                pfc.AddFontFile(ttfPath);
                // Falls back to the file name without its extension when the file holds no family,
                // and to Arial when loading the file throws.
                return pfc.Families.FirstOrDefault()?.Name ?? System.IO.Path.GetFileNameWithoutExtension(ttfPath);
            }
            catch (Exception)
            {
                return GenericFontFamilyToRender;
            }
        }

        private async Task<string> GetGoogleFontTTFUrl(string fontFamily)
        {
            string urlSafeFamily = Uri.EscapeDataString(fontFamily);
            string response = await _httpClient.GetStringAsync(
                $"https://fonts.googleapis.com/css?family={urlSafeFamily}");
            // Takes the first https link ending in .ttf from the returned CSS.
            Match match = Regex.Match(response, @"https://[^)]+\.ttf");
            return match.Success ? match.Value : null;
        }

        public void CleanupCache()
        {
            // The limit is 104,857,600 bytes, compared with the sum over every .ttf in the cache
            // tree.
            const long maxCacheBytes = 100 * 1024 * 1024;

            var cacheDir = new DirectoryInfo(_cacheDir);
            var ttfFiles = cacheDir.GetFiles("*.ttf", SearchOption.AllDirectories).ToList();
            long totalBytes = ttfFiles.Sum(f => f.Length);

            if (totalBytes <= maxCacheBytes)
                return;

            // Sorting by oldest access first deletes files least recently used until the total is
            // at or under the limit; e.g. 130 MB of fonts loses its oldest files until at least 30
            // MB is counted as removed.
            ttfFiles.Sort((a, b) => a.LastAccessTimeUtc.CompareTo(b.LastAccessTimeUtc));

            foreach (var file in ttfFiles)
            {
                if (totalBytes <= maxCacheBytes)
                    break;

                try
                {
                    totalBytes -= file.Length;
                    var parentDir = file.Directory;
                    file.Delete();
                    // A font folder left empty is removed as well, but the cache root itself is
                    // not.
                    if (parentDir != null && parentDir.FullName != _cacheDir && parentDir.GetFiles().Length == 0)
                        parentDir.Delete();
                    _log.Info($"Cache cleanup: deleted {file.Name} ({file.Length / 1024}KB)");
                }
                catch (IOException ex)
                {
                    // A file that cannot be deleted is logged and skipped, and the loop moves on
                    // to the next oldest.
                    _log.Info($"Cache cleanup: skipped {file.Name} (locked): {ex.Message}");
                }
            }

            _log.Info($"Font cache after cleanup: {totalBytes / (1024 * 1024)}MB");
        }

        private static string SanitizeFileName(string name)
        {
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }

        public string GetFontFamilyToRender(string fontName, string internalGoogleFontFamilyName)
        {
            var (fontDir, _) = GetFontPaths(fontName);
            // Backslashes become forward slashes and the family name follows '#', the form WPF
            // uses to load a family from a font folder URI.
            var folder = fontDir.Replace("\\", "/");
            return $"file:///{folder}/#{internalGoogleFontFamilyName}";
        }

        /// <summary>
        /// Does not throw for a failed download: any exception is logged and yields an entry marked
        /// missing that renders with Arial.
        /// </summary>
        public async Task<WindowsOrGoogleFont> DownloadAndCreateFontEntry(string fontName)
        {
            var entry = new WindowsOrGoogleFont
            {
                FontName = fontName,
                IsWindowsFont = false,
                IsGoogleFont = true
            };

            try
            {
                _log.Info($"Google Fonts: downloading '{fontName}'...");
                string ttfPath = await EnsureFontCached(fontName);
                
                if (string.IsNullOrEmpty(ttfPath))
                {
                    _log.Warn($"Google Fonts: download returned empty path for '{fontName}'");
                    entry.IsGoogleFontMissing = true;
                    entry.FontFamilyToRender = GenericFontFamilyToRender;
                    return entry;
                }

                _log.Info($"Google Fonts: downloaded '{fontName}' to {ttfPath}");
                entry.IsGoogleFontMissing = false;
                // The family name embedded in the file can differ from the requested Google font
                // name, and the render URI is built from the embedded one.
                string internalName = GetInternalFontName(ttfPath);
                entry.FontFamilyToRender = GetFontFamilyToRender(fontName, internalName);
            }
            catch (Exception ex)
            {
                _log.Error($"Google Fonts: failed to download '{fontName}'", ex);
                entry.IsGoogleFontMissing = true;
                entry.FontFamilyToRender = GenericFontFamilyToRender;
            }

            return entry;
        }

        /// <summary>
        /// Looks only in the cache, with no network access, and returns null when the TTF is
        /// absent.
        /// </summary>
        public string? GetCachedFontLocalPath(string fontName)
        {
            var (fontDir, ttfPath) = GetFontPaths(fontName);
            if (File.Exists(ttfPath))
            {
                File.SetLastAccessTimeUtc(ttfPath, DateTime.UtcNow);
                return ttfPath;
            }
            return null;
        }

        public WindowsOrGoogleFont? CreateFontEntryFromCache(string fontName)
        {
            string? ttfPath = GetCachedFontLocalPath(fontName);
            // Null means the font is not on disk yet; no download is attempted here.
            if (string.IsNullOrEmpty(ttfPath)) return null;

            _log.Info($"Google Fonts: '{fontName}' found on disk at {ttfPath}");
            string internalName = GetInternalFontName(ttfPath);
            return new WindowsOrGoogleFont
            {
                FontName = fontName,
                IsWindowsFont = false,
                IsGoogleFont = true,
                IsGoogleFontMissing = false,
                FontFamilyToRender = GetFontFamilyToRender(fontName, internalName)
            };
        }
    }
}
