using ZENLEVIA.ViewModels.BT;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTermin : ContentPage
    {
        private Label lblUeberschrift;
        private Grid gdGesamt;
        private ContentView MyLoadingView;
        private ActivityIndicator MyActivityIndicator;
        private Label MyLoadingText;

        private PageLeistungskopf PageLeistungskopf { get; set; }

        public PageTermin(PageTerminViewModel pageTerminViewModel, string dtsAppointmentHeader)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            this.BindingContext = pageTerminViewModel;
            Title = "Termin";
            var (existingElement, element) = XFTable.GeneriereXFTable(pageTerminViewModel.DtbAppointmentDetail, false, PfeileClicked);
            // The table grid spans one column per entry in element and one row more than its row
            // definitions, placed from the top-left cell of gdGesamt.
            gdGesamt.Children.Add(existingElement, 0, element.Count, 0, 1 + element.RowDefinitions.Count);
            setGrid(element);

            // The sync controller's show and hide events drive the loading overlay for this page's
            // lifetime.
            pageTerminViewModel.SyncController.LoadButtonShow += PageExtensions.ButtonExtension.ShowButton;
            pageTerminViewModel.SyncController.LoadButtonHide += PageExtensions.ButtonExtension.HideButton;
        }

        private void InitializeComponent()
        {
            On<iOS>().SetUseSafeArea(true);
            Title = "Termin";

            var absoluteLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var backgroundImage = new Image
            {
                Aspect = Aspect.Fill,
                Source = LoadImageResource("ZENLEVIA.Images.Hintergrund_blau_verlauf.png")
            };
            AbsoluteLayout.SetLayoutBounds(backgroundImage, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(backgroundImage, AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(backgroundImage);

            var mainStack = new StackLayout
            {
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var headerStack = new StackLayout
            {
                Padding = new Thickness(5d),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromRgb(38, 50, 134),
                HeightRequest = 40d
            };

            var imgBack = new Image
            {
                Source = LoadImageResource("ZENLEVIA.Images.pfeil_menue.png"),
                HeightRequest = 38d,
                WidthRequest = 38d,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d)
            };
            var tapBack = new TapGestureRecognizer();
            tapBack.Tapped += PfeilLinks_Clicked;
            imgBack.GestureRecognizers.Add(tapBack);
            headerStack.Children.Add(imgBack);

            lblUeberschrift = new Label
            {
                Text = "Arbeitsscheinverwaltung",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            headerStack.Children.Add(lblUeberschrift);

            var imgMenu = new Image
            {
                Source = LoadImageResource("ZENLEVIA.Images.menue.png"),
                HeightRequest = 30d,
                WidthRequest = 30d,
                HorizontalOptions = LayoutOptions.End
            };
            var tapMenu = new TapGestureRecognizer();
            tapMenu.Tapped += Menu_Clicked;
            imgMenu.GestureRecognizers.Add(tapMenu);
            headerStack.Children.Add(imgMenu);

            mainStack.Children.Add(headerStack);

            var contentStack = new StackLayout
            {
                Padding = new Thickness(5d),
                BackgroundColor = Color.Transparent
            };

            gdGesamt = new Grid
            {
                RowSpacing = 2d
            };
            gdGesamt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
            gdGesamt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });

            var scrollView = new ScrollView
            {
                Content = gdGesamt
            };
            contentStack.Children.Add(scrollView);
            mainStack.Children.Add(contentStack);

            var footerStack = new StackLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 20d
            };
            mainStack.Children.Add(footerStack);

            absoluteLayout.Children.Add(mainStack);

            MyLoadingView = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                Padding = new Thickness(10d, 0d),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(MyLoadingView, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(MyLoadingView, AbsoluteLayoutFlags.All);

            var loadingOuterStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var loadingFrame = new Frame
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                BorderColor = Color.Blue,
                HasShadow = true
            };

            var loadingInnerStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HeightRequest = 200d,
                WidthRequest = 300d,
                BackgroundColor = Color.White
            };

            MyActivityIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0d, 50d, 0d, 0d),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Color = Color.Blue,
                WidthRequest = 30d,
                HeightRequest = 30d
            };
            loadingInnerStack.Children.Add(MyActivityIndicator);

            MyLoadingText = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Loading..."
            };
            loadingInnerStack.Children.Add(MyLoadingText);

            loadingFrame.Content = loadingInnerStack;
            loadingOuterStack.Children.Add(loadingFrame);
            MyLoadingView.Content = loadingOuterStack;

            absoluteLayout.Children.Add(MyLoadingView);

            Content = absoluteLayout;
        }

        private static ImageSource LoadImageResource(string resourceName)
        {
            return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = resourceName }).ProvideValue(null);
        }

        public void PfeileClicked(object sender, EventArgs e)
        {
            // Only arrow buttons whose binding context is a row dictionary open a detail view; any
            // other sender is ignored.
            if (sender is ImageButton imgButton && imgButton.BindingContext is Dictionary<string, object?> rowData) 
            {
                if (rowData != null)
                {

                    // The casts require UNI_ORDER and PRONR to hold boxed longs and AUFNR a
                    // string; a missing key or other type throws here.
                    long uniOrder = (long)rowData["UNI_ORDER"];
                    string aufNr = (string)rowData["AUFNR"];
                    long pronr = (long)rowData["PRONR"];
                    // The tab title joins the order type and its text, with "--" when the text is
                    // absent, e.g. "12 - Wartung".
                    string tmpAuart = TableTypeHelper.GetLongValueByTableType(PageTerminViewModel.PageTerminTableTypes, rowData, "AUART", null, false) + " - "
                        + TableTypeHelper.GetStringValueByTableType(PageTerminViewModel.PageTerminTableTypes, rowData, "KTEXT", "--", false);
                    TabbedPage tabPage;
                    // A nonzero UNI_ORDER marks a work order; zero opens the row as a purchase
                    // instead.
                    if (uniOrder != 0)
                    {

                        tabPage = new PageMenueTermin(
                            (PageTerminViewModel)this.BindingContext,
                            PageMenueTermin.ORDERARTDATA,
                            aufNr,
                            pronr,
                            PageMenueTermin.MELDUNG_SONSTIGES,
                            PageMenueTermin.DEFAULT_NUMOUNT,
                            MaterialEntryType.Unknown.ToString(), false, tmpAuart);
                        
                    }
                    else
                    {

                        tabPage = new PageMenueTermin(
                            (PageTerminViewModel)this.BindingContext,
                            PageMenueTermin.PURCHASEDATA,
                            aufNr,
                            pronr,
                            PageMenueTermin.MELDUNG_SONSTIGES,
                            PageMenueTermin.DEFAULT_NUMOUNT,
                            MaterialEntryType.Unknown.ToString(), false, tmpAuart);
                       
                    }

                    // The push is not awaited, so the tap handler returns before the navigation
                    // finishes.
                    Navigation.PushAsync(tabPage);

                }
            }
        }


        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            
            await Navigation.PopAsync();
            
        }

        private async void Menu_Clicked(object sender, EventArgs e)
        {
            
            // Navigates through the shell route of the main menu rather than popping the stack.
            await AppShell.Current.GoToAsync(nameof(MenuItems.PageMainMenu), true);
           
        }
    }
}
