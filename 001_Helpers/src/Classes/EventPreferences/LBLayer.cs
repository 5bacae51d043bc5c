/*
 * Describes one element of a theme template's layout: a button, text, image or shape. Position,
 * size, rotation, order, font size and width are strings that are not parsed here. The constants
 * give the allowed Type values and the fixed Name and ImagePath strings that LBThemeTemplate uses
 * to look up the start-session and background layers.
 */
using Newtonsoft.Json;
using System;

namespace Helpers.Classes.EventPreferences
{
    public class LBLayer
    {
        /// <summary>
        /// Type holds one of these strings or a shape type below. Type is a plain string, so no
        /// other value is rejected.
        /// </summary>
        public const string ButtonType = "Button";
        public const string TextType = "Text";
        public const string ImageType = "Image";
        /// <summary>
        /// Built-in image names for the start-session and browse buttons. Each pairs with a Name
        /// constant below.
        /// </summary>
        public const string StartGIFSessionButtonImagePath = "GIF_white";
        public const string StartSlowMoOr360SessionButtonImagePath = "Boomerang_white";
        public const string StartPrintSessionButtonImagePath = "Photo_white";
        public const string StartVideoSessionButtonImagePath = "Video_white";
        public const string BrowseButtonImagePath = "browse_white";
        /// <summary>
        /// LBThemeTemplate.GetLayerByName matches these Names with ordinal ==, so case and spelling
        /// must match exactly.
        /// </summary>
        public const string StartGIFSessionButtonName = "GIF";
        public const string StartSlowMoOr360SessionButtonName = "Boomerang";
        public const string StartPrintSessionButtonName = "Photo";
        public const string StartVideoSessionButtonName = "Video";
        public const string BrowseButtonName = "browse";
        public const string BackgroundImageName = "background";

        /// <summary>
        /// Shape type values. FillColor, StrokeColor and StrokeWidth below style these shapes.
        /// </summary>
        public const string LineType = "Line";
        public const string RectangleType = "Rectangle";
        public const string EllipseType = "Ellipse";
        public const string StarType = "Star";
        /// <summary>
        /// Fallback font family name. It is not applied to FontStyle automatically in this class.
        /// </summary>
        public const string DefaultFontStyle = "Arial";

        public string Type { get; set; }

        public string Text { get; set; }

        public string FontStyle { get; set; }

        public string FontSize { get; set; }

        public string FontColor { get; set; }

        public string FontWeight { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }

        public string LeftX { get; set; }

        public string TopY { get; set; }

        public string Rotation { get; set; }

        public string OrderIndex { get; set; }

        public string ImagePath { get; set; }

        public string Name { get; set; }

        public bool KeepAspect { get; set; }
        
        public string FillColor { get; set; }
        
        public string StrokeColor { get; set; }
        
        public int StrokeWidth { get; set; }

        public bool IsDropShadowEnabled { get; set; }

        public string ShadowColor { get; set; }

        public int ShadowAngle { get; set; }

        public int ShadowDistance { get; set; }

        public int ShadowSpread { get; set; }

        /// <summary>
        /// Nullable, so an absent opacity can be told apart from an explicit 0.
        /// </summary>
        public int? Opacity { get; set; }

        public bool IsGoogleFont { get; set; }

        public string ImageContentHash { get; set; }

        /// <summary>
        /// Local upload state. JsonIgnore keeps it out of the JSON, so it is lost on a round trip.
        /// </summary>
        [JsonIgnore]
        public string LocalImageFileFullPath { get; set; }

        [JsonIgnore]
        public bool IsImageUploaded { get; set; }
    }
}
