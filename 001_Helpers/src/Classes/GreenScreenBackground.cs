/*
 * Describes a green-screen background: a background asset, an optional overlay asset and a
 * position and size for the keyed image, with files found through the current event's asset
 * folder. Images, pixel size and a shortened file name are loaded lazily on first read and kept in
 * fields. Changing BackgroundAssetId clears every cache that depends on it, and changing
 * OverlayAssetId clears the overlay and both composites, so the next read rebuilds them.
 * FinalImage and FinalImageLarge draw the overlay, scaled to fit and centred, over the background.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using log4net;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    [Serializable]
    public class GreenScreenBackground : BaseClass
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Size argument for preview images; FinalImageLarge passes 1920 instead.
        /// </summary>
        private const int ImageThumbSize = 950;

        public string BackgroundFile { get; set; }

        public int Top { get; set; }

        public int Left { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        private int _backgroundWidth;
        /// <summary>
        /// Filled lazily from the background file's pixel size and excluded from XML and JSON; a
        /// value set before the first read is replaced by that read when the file exists.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public int BackgroundWidth
        {
            get
            {
                EnsureBackgroundDimensionsLoaded();
                return _backgroundWidth;
            }
            set
            {
                _backgroundWidth = value;
            }
        }

        private int _backgroundHeight;
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public int BackgroundHeight
        {
            get
            {
                EnsureBackgroundDimensionsLoaded();
                return _backgroundHeight;
            }
            set
            {
                _backgroundHeight = value;
            }
        }

        [JsonIgnore]
        public string BackgroundAssetFullPath
        {
            get
            {
                // Built from the current event id in AppSettings, so the path follows whichever
                // event is active when it is read.
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, BackgroundAssetId);
            }
        }

        [JsonIgnore]
        public string OverlayAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, OverlayAssetId);
            }
        }

        private bool _backgroundDimensionsLoaded;

        private string _backgroundAssetId;
        public string BackgroundAssetId
        {
            get
            {
                return _backgroundAssetId;
            }
            set
            {
                // Clears the cached size, compacted name and images so they are re-read for the new asset.
                _backgroundAssetId = value;
                _backgroundDimensionsLoaded = false;
                _backgroundWidth = 0;
                _backgroundHeight = 0;
                _compactedFileName = null;
                _background = null;
                _finalImage = null;
                _finalImageLarge = null;
               
                // Both names are raised because the full path is derived from the id.
                NotifyPropertyChanged("BackgroundAssetId");
                NotifyPropertyChanged("BackgroundAssetFullPath");
            }
        }

        private void EnsureBackgroundDimensionsLoaded()
        {
            // The flag is set before any file access, so an empty id or a missing file leaves 0 x
            // 0, and the load is not retried until the id changes.
            if (_backgroundDimensionsLoaded) return;
            _backgroundDimensionsLoaded = true;

            if (string.IsNullOrEmpty(_backgroundAssetId)) return;

            string path = BackgroundAssetFullPath;
            if (File.Exists(path))
            {
                var imageSize = WpfImageUtility.GetImageSize(path);
                // The measured size is truncated to whole pixels, e.g. 1919.6 becomes 1919.
                _backgroundWidth = (int)imageSize.Width;
                _backgroundHeight = (int)imageSize.Height;
            }
        }

        private string _overlayAssetId;
        public string OverlayAssetId
        {
            get
            {
                return _overlayAssetId;
            }
            set
            {
                // Clears the decoded overlay and both composites; the background image and its
                // size stay cached.
                _overlayAssetId = value;
                _overlay = null;
                _finalImage = null;
                _finalImageLarge = null;
            }
        }

        private BitmapImage _background;
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public BitmapImage Background
        {
            get 
            {
                // Decoded once the file exists; while it is missing, each read checks the disk
                // again and returns null.
                if(_background == null && File.Exists(BackgroundAssetFullPath))
                {
                    _background = WpfImageUtility.ToBitmapImageNoWait(BackgroundAssetFullPath, ImageThumbSize, false);
                }
                return _background; 
            }
            set 
            { 
                _background = value; 
            }
        }

        private BitmapImage _overlay;
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public BitmapImage Overlay
        {
            get 
            {
                if(_overlay == null && File.Exists(OverlayAssetFullPath))
                {
                    _overlay = WpfImageUtility.ToBitmapImageNoWait(OverlayAssetFullPath, ImageThumbSize, false);
               
                }
                return _overlay; 
            }
            set { _overlay = value; }
        }

        private BitmapSource _finalImage;
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public BitmapSource FinalImage
        {
            get 
            {
                if(_finalImage == null)
                {
                    // With no overlay file, or no background, the composite is the background
                    // image itself.
                    if (!File.Exists(OverlayAssetFullPath) || Background == null)
                    {
                        _finalImage = Background;
                    }
                    else
                    {
                        // Both images are converted to Pbgra32 so Combine can blit them, and the
                        // overlay is drawn onto the converted background.
                        WriteableBitmap bitmap = BitmapFactory.ConvertToPbgra32Format(Background);
                        WriteableBitmap overlayBmp = BitmapFactory.ConvertToPbgra32Format(Overlay);
                        Combine(bitmap, overlayBmp);

                        _finalImage = bitmap;
                    }
                }
                return _finalImage; 
            }
            set { _finalImage = value; }
        }

        private BitmapSource _finalImageLarge;
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public BitmapSource FinalImageLarge
        {
            get
            {
                try
                {
                    // Built only when the background file exists; otherwise the cached value,
                    // possibly null, is returned and the next read tries again.
                    if (_finalImageLarge == null && File.Exists(BackgroundAssetFullPath))
                    {
                        // Large images are loaded at size 1920 and wait for the file to be
                        // unlocked.
                        if (!File.Exists(OverlayAssetFullPath))
                            _finalImageLarge = WpfImageUtility.ToBitmapImageWaitForUnlock(BackgroundAssetFullPath, 1920, true);
                        else
                        {
                            WriteableBitmap bitmap = BitmapFactory.ConvertToPbgra32Format(WpfImageUtility.ToBitmapImageWaitForUnlock(BackgroundAssetFullPath, 1920, true));
                            WriteableBitmap overlayBmp = BitmapFactory.ConvertToPbgra32Format(WpfImageUtility.ToBitmapImageWaitForUnlock(OverlayAssetFullPath, 1920, true));
                            Combine(bitmap, overlayBmp);

                            _finalImageLarge = bitmap;

                        }
                    }
                    return _finalImageLarge;
                }
                catch (Exception ex)
                {
                    // Any load or compositing failure is logged and reported as null, leaving the
                    // cache empty so a later read retries.
                    log.Error("Unable to load final image ", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Maximum length passed to GenerateCompactedFileName for the displayed background name.
        /// </summary>
        private const int _maxFileNameLength = 25;
        private string _compactedFileName;
        [JsonIgnore]
        public string CompactedFileName
        {
            get
            {
                // Stays null, and is retried on each read, while there is no asset id or its file
                // is missing.
                if (_compactedFileName == null && !string.IsNullOrEmpty(_backgroundAssetId))
                {
                    string path = BackgroundAssetFullPath;
                    if (File.Exists(path))
                    {
                        _compactedFileName = DirectoryUtility.GenerateCompactedFileName(path, _maxFileNameLength);
                    }
                }
                return _compactedFileName;
            }
            set
            {
                _compactedFileName = value;
                NotifyPropertyChanged("CompactedFileName");
            }
        }

        /// <summary>
        /// Scales the overlay by the smaller of the width and height ratios so it fits inside the
        /// background without distortion, then centres it: a 950 x 600 background with a 1900 x
        /// 1000 overlay gives ratios 0.5 and 0.6, so the overlay is drawn at 950 x 500 with a top
        /// offset of 50.
        /// </summary>
        private void Combine(WriteableBitmap bitmap, WriteableBitmap overlaybitmap)
        {
            double calculatedScaleX = (double)bitmap.PixelWidth / overlaybitmap.PixelWidth;
            double calculatedScaleY = (double)bitmap.PixelHeight / overlaybitmap.PixelHeight;
            double overlayMaxWidth = overlaybitmap.PixelWidth * (calculatedScaleX < calculatedScaleY ? calculatedScaleX : calculatedScaleY);
            double overlayMaxHeight = overlaybitmap.PixelHeight * (calculatedScaleX < calculatedScaleY ? calculatedScaleX : calculatedScaleY);

            bitmap.Blit(new Rect(((bitmap.PixelWidth - overlayMaxWidth) / 2), ((bitmap.PixelHeight - overlayMaxHeight) / 2), overlayMaxWidth, overlayMaxHeight),
                overlaybitmap,
                new Rect(0, 0, overlaybitmap.PixelWidth, overlaybitmap.PixelHeight));
        }

        /// <summary>
        /// All four values at zero means no location or size was set; any single non-zero value
        /// counts as configured.
        /// </summary>
        public bool IsKeyedImageLocationAndSizeConfigured()
        {
            return this.Top != 0 || this.Left != 0 || this.Width != 0 || this.Height != 0;
        }

    }
}
