/*
 * Builds the page's view tree in code: a stretched background image under a header with back and
 * menu taps, a scrollable two-column grid, a footer, and a hidden loading overlay added last so it
 * covers everything.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    public partial class PageTermin : ContentPage
    {
        private Label lblUeberschrift;
        private Grid gdGesamt;
        private ContentView MyLoadingView;
        private ActivityIndicator MyActivityIndicator;
        private Label MyLoadingText;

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

            var scrollView = new Xamarin.Forms.ScrollView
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

        /// <summary>
        /// Resolves an embedded image by its resource name through ImageResourceExtension, used
        /// here outside XAML.
        /// </summary>
        private static ImageSource LoadImageResource(string resourceName)
        {
            return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = resourceName }).ProvideValue(null);
        }

    }
}
