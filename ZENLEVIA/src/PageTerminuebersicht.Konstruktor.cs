/*
 * Constructor half of a Xamarin.Forms content page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.CommunityToolkit.Extensions;
using ZENLEVIA.Models;
using ZENLEVIA.ViewModels;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTerminuebersicht : ContentPage
    {
        public PageTerminuebersicht()
        {
            // Builds the controls declared in the page's XAML; named element fields stay null
            // until this returns.
            InitializeComponent();
        }
    }
}
