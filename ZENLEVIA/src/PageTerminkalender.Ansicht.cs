/*
 * Builds the appointment calendar page in code. A full-page background image and the main column
 * sit in an AbsoluteLayout. A hidden loading overlay is added after them so that it covers both
 * when shown. Taps and clicks are wired to the page's handlers.
 */
using System.CodeDom.Compiler;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Permissions.Abstractions;

namespace ZENLEVIA
{
    public partial class PageTerminkalender : ContentPage
    {
        private Label lblUeberschrift, lblTerminUeberschrift, lblTermin, lblMonat, lblTerminedestages, lblTerminHierhinVerschieben, MyLoadingText;
        private Grid grUeberschrift, Kalender;
        private ImageButton imgMitOhneListe;
        private ScrollView svScrollView;
        private StackLayout slFeiertage;
        private ListView lvTermine;
        private ContentView MyLoadingView;
        private ActivityIndicator MyActivityIndicator;

        private void InitializeComponent()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            var rootLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var hintergrund = new Image
            {
                Aspect = Aspect.Fill,
                Source = ResourceImage("ZENLEVIA.Images.Hintergrund_blau_verlauf.png")
            };
            AbsoluteLayout.SetLayoutBounds(hintergrund, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(hintergrund, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(hintergrund);

            var mainLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            // Kopfzeile
            var headerLayout = new StackLayout
            {
                Padding = new Thickness(5d),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromRgb(38, 50, 134),
                HeightRequest = 40d
            };

            var pfeilLinks = new Image
            {
                Source = ResourceImage("ZENLEVIA.Images.pfeil_menue.png"),
                HeightRequest = 38d,
                WidthRequest = 38d,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d)
            };
            var pfeilLinksTap = new TapGestureRecognizer();
            pfeilLinksTap.Tapped += PfeilLinks_Clicked;
            pfeilLinks.GestureRecognizers.Add(pfeilLinksTap);
            headerLayout.Children.Add(pfeilLinks);

            lblUeberschrift = new Label
            {
                Text = "Terminkalender",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            headerLayout.Children.Add(lblUeberschrift);
            mainLayout.Children.Add(headerLayout);

            var contentLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent
            };

            // Nächster Termin und Monatsauswahl
            grUeberschrift = new Grid
            {
                Padding = new Thickness(5d, 10d, 5d, 0d),
                ColumnSpacing = 2d,
                RowSpacing = 2d
            };
            grUeberschrift.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grUeberschrift.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grUeberschrift.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grUeberschrift.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grUeberschrift.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
            grUeberschrift.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d) });
            grUeberschrift.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d) });

            lblTerminUeberschrift = new Label
            {
                Margin = new Thickness(5d, 0d, 5d, 0d),
                Text = "nächster Termin",
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 14d,
                TextColor = Color.White
            };
            Grid.SetRow(lblTerminUeberschrift, 0);
            Grid.SetColumn(lblTerminUeberschrift, 0);
            grUeberschrift.Children.Add(lblTerminUeberschrift);

            lblTermin = new Label
            {
                Margin = new Thickness(5d, 0d, 5d, 0d),
                Text = "Objekt",
                FontSize = 14d,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };
            Grid.SetRow(lblTermin, 1);
            Grid.SetColumn(lblTermin, 0);
            grUeberschrift.Children.Add(lblTermin);

            lblMonat = new Label
            {
                Text = "Monat",
                FontSize = 14d,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White
            };
            Grid.SetRow(lblMonat, 0);
            Grid.SetColumn(lblMonat, 1);
            Grid.SetRowSpan(lblMonat, 2);
            grUeberschrift.Children.Add(lblMonat);

            imgMitOhneListe = new ImageButton
            {
                Source = ResourceImage("ZENLEVIA.Images.Liste_aus_weiss.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 25d,
                WidthRequest = 25d,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            imgMitOhneListe.Clicked += MitOhneListe_Clicked;
            Grid.SetRow(imgMitOhneListe, 0);
            Grid.SetColumn(imgMitOhneListe, 2);
            Grid.SetRowSpan(imgMitOhneListe, 2);
            grUeberschrift.Children.Add(imgMitOhneListe);

            var btnVorigerMonat = new ImageButton
            {
                Source = ResourceImage("ZENLEVIA.Images.pfeil_blau_links.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 50d,
                WidthRequest = 50d,
                BackgroundColor = Color.Transparent
            };
            btnVorigerMonat.Clicked += BtnVorigerMonat_Clicked;
            Grid.SetRow(btnVorigerMonat, 0);
            Grid.SetColumn(btnVorigerMonat, 3);
            Grid.SetRowSpan(btnVorigerMonat, 2);
            grUeberschrift.Children.Add(btnVorigerMonat);

            var btnNaechsterMonat = new ImageButton
            {
                Source = ResourceImage("ZENLEVIA.Images.pfeil_blau_rechts.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 50d,
                WidthRequest = 50d,
                BackgroundColor = Color.Transparent
            };
            btnNaechsterMonat.Clicked += BtnNaechsterMonat_Clicked;
            Grid.SetRow(btnNaechsterMonat, 0);
            Grid.SetColumn(btnNaechsterMonat, 4);
            Grid.SetRowSpan(btnNaechsterMonat, 2);
            grUeberschrift.Children.Add(btnNaechsterMonat);

            contentLayout.Children.Add(grUeberschrift);

            // Kalender und Terminliste
            svScrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical
            };

            var scrollLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Kalender = new Grid
            {
                Margin = new Thickness(5d, 0d, 10d, 0d),
                ColumnSpacing = 2d,
                RowSpacing = 2d
            };
            Kalender.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35d) });
            for (int spalte = 0; spalte < 7; spalte++)
            {
                Kalender.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            scrollLayout.Children.Add(Kalender);

            slFeiertage = new StackLayout();
            scrollLayout.Children.Add(slFeiertage);

            lblTerminedestages = new Label
            {
                Text = "Termine",
                FontSize = 17d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                Margin = new Thickness(5d, 0d)
            };
            scrollLayout.Children.Add(lblTerminedestages);

            var trennlinie = new BoxView
            {
                BackgroundColor = Color.White,
                CornerRadius = new CornerRadius(5d),
                HeightRequest = 1d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = new Thickness(5d)
            };
            scrollLayout.Children.Add(trennlinie);

            lblTerminHierhinVerschieben = new Label
            {
                Text = "Den nächsten Termin auf diesen Tag verschieben.",
                TextColor = Color.FromRgb(229, 128, 73),
                FontSize = 14d,
                Margin = new Thickness(5d, 0d)
            };
            var verschiebenTap = new TapGestureRecognizer();
            verschiebenTap.Tapped += TerminHierhinVerschieben_Clicked;
            lblTerminHierhinVerschieben.GestureRecognizers.Add(verschiebenTap);
            scrollLayout.Children.Add(lblTerminHierhinVerschieben);

            lvTermine = new ListView
            {
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(5d),
                BackgroundColor = Color.Transparent
            };
            lvTermine.ItemTapped += LvTermine_ItemTapped;
            lvTermine.ItemTemplate = new DataTemplate(CreateTerminCell);
            scrollLayout.Children.Add(lvTermine);

            svScrollView.Content = scrollLayout;
            contentLayout.Children.Add(svScrollView);
            mainLayout.Children.Add(contentLayout);
            rootLayout.Children.Add(mainLayout);

            // Ladeanzeige
            MyLoadingView = new ContentView
            {
                BackgroundColor = Color.FromRgba(38, 53, 139, 128),
                Padding = new Thickness(10d, 0d),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(MyLoadingView, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(MyLoadingView, AbsoluteLayoutFlags.All);
            Grid.SetRow(MyLoadingView, 1);

            var loadingOuter = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };

            var loadingFrame = new Frame
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                BorderColor = Color.FromRgb(155, 163, 200),
                HasShadow = false,
                BackgroundColor = Color.FromRgb(38, 53, 139),
                CornerRadius = 5f
            };

            var loadingInner = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 200d,
                WidthRequest = 300d,
                BackgroundColor = Color.Transparent
            };

            MyActivityIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0d, 50d, 0d, 0d),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Color = Color.White,
                WidthRequest = 80d,
                HeightRequest = 80d
            };
            loadingInner.Children.Add(MyActivityIndicator);

            MyLoadingText = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Loading...",
                Margin = new Thickness(5d, 0d)
            };
            loadingInner.Children.Add(MyLoadingText);

            loadingFrame.Content = loadingInner;
            loadingOuter.Children.Add(loadingFrame);
            MyLoadingView.Content = loadingOuter;
            rootLayout.Children.Add(MyLoadingView);

            Content = rootLayout;
        }

        private static ImageSource ResourceImage(string source)
        {
            // Runs the XAML image markup extension directly, passing null as the service provider,
            // to turn an embedded resource name into an ImageSource.
            var extension = new ImageResourceExtension { Source = source };
            return (ImageSource)((IMarkupExtension)extension).ProvideValue(null);
        }
    }
}
