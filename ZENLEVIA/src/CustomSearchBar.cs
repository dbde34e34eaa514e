/*
 * Adds two bindable colours to a SearchBar, one for the magnifier icon and one for the border.
 */
using Xamarin.Forms;

namespace ZENLEVIA
{
    /// <summary>
    /// SearchBar mit einstellbarer Farbe für Lupe und Rahmen (wird vom Renderer gelesen)
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
        /// <summary>
        /// Each colour defaults to Color.Default until XAML, a style or a binding sets it.
        /// </summary>
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(CustomSearchBar), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomSearchBar), Color.Default);

        /// <summary>
        /// The wrappers only read and write the bindable store, and bindings set the value through
        /// SetValue without passing through them.
        /// </summary>
        public Color IconColor
        {
            get { return (Color)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
