/*
 * Holds a start-screen layout, made of a size, a name and a list of layers. It looks up layers by
 * the fixed names defined on LBLayer. Each button helper returns that layer's text, or an empty
 * string when no layer has the name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Helpers.Classes.EventPreferences
{
    public class LBThemeTemplate
    {
        public LBThemeTemplate()
        {
            this.Layers = new List<LBLayer>();
        }

        public string Height { get; set; }

        public string Width { get; set; }

        public string Name { get; set; }

        public List<LBLayer> Layers { get; set; }

        /// <summary>
        /// Returns the first layer whose Name equals the argument (ordinal, case-sensitive), or
        /// null if none does. Duplicate names resolve to the earliest in the list.
        /// </summary>
        public LBLayer GetLayerByName(string name)
        {
            return this.Layers.Where(l => l.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// A missing layer gives an empty string, but a found layer with null Text still returns
        /// null.
        /// </summary>
        public string GetTextForStartSlowMoOr360SessionButton()
        {
            var layer = this.GetLayerByName(LBLayer.StartSlowMoOr360SessionButtonName);

            if(layer == null)
            {
                return string.Empty;
            }

            return layer.Text;
        }

        public string GetTextForStartPrintSessionSessionButton()
        {
            var layer = this.GetLayerByName(LBLayer.StartPrintSessionButtonName);

            if (layer == null)
            {
                return string.Empty;
            }

            return layer.Text;
        }

        public string GetTextForStartGIFSessionButton()
        {
            var layer = this.GetLayerByName(LBLayer.StartGIFSessionButtonName);

            if (layer == null)
            {
                return string.Empty;
            }

            return layer.Text;
        }

        public string GetTextForStartVideoSessionButton()
        {
            var layer = this.GetLayerByName(LBLayer.StartVideoSessionButtonName);

            if (layer == null)
            {
                return string.Empty;
            }

            return layer.Text;
        }

        /// <summary>
        /// Returns the layer named "background", or null if the template has none.
        /// </summary>
        public LBLayer GetBackgroundImageLayer()
        {
            return this.GetLayerByName(LBLayer.BackgroundImageName);
        }
    }
}
