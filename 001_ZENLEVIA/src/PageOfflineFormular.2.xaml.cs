using ZENLEVIA.TableObjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageOfflineFormular : ContentPage
    {
        /// <summary>
        /// Only builds the XAML tree; lists, labels and handlers are filled elsewhere.
        /// </summary>
        public PageOfflineFormular()
        {
            InitializeComponent();
        }
    }
}
