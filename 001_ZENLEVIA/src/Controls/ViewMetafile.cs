using Mapsui.Geometries;
using SkiaSharp;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

/// <summary>
/// Wrapper um die Metafiles anzeigen zu können.
/// </summary>
namespace ZENLEVIA.Controls
{
    /// <summary>
    /// Names "Text" as the XAML content property, but this class declares no Text member; the
    /// drawing is driven by MetafilesAsString and MitMarkierungen.
    /// </summary>
    [ContentProperty("Text")]
    public class ViewMetafile : View
    {
        #region Properties

        /// <summary>
        /// Metafile die anzuzeigen sind
        /// </summary>
        public List<string> MetafilesAsString { get; set; }

        /// <summary>
        /// Sollen die Markierungen mit ausgegeben werden.
        /// </summary>
        public bool MitMarkierungen { get; set; } = true;

        #endregion
    }
}
