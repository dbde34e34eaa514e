using SkiaSharp;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

/// <summary>
/// Wrapper um die Metafiles anzeigen zu können.
/// </summary>
namespace ZENLEVIA.Controls
{
    public partial class ViewMetafile
    {
        #region Properties

        #endregion
    }
}
