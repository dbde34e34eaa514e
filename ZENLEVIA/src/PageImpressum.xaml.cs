/*
 * Shows a fixed HTML legal notice in a web view with the navigation bar hidden, and a click
 * handler takes the user back by popping this page off the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageImpressum : ContentPage
    {
        public PageImpressum()
        {
            // Must run first so that wvInhalt, declared in the XAML, exists before its Source is
            // set below.
            InitializeComponent();
            // With the bar hidden, going back from this page depends on PfeilLinks_Clicked.
            NavigationPage.SetHasNavigationBar(this, false);
            
            HtmlWebViewSource htmlTest = new HtmlWebViewSource();

            // String.Format gets no arguments here, so the text passes through unchanged; a curly
            // brace added to the HTML would make it throw a FormatException.
            htmlTest.Html = String.Format(@"<html><body>
                Beispiel Software GmbH<br />
                Musterstraße 1 <br />
                12345 Musterstadt <br />
                Deutschland <br />
                <br />
                <br />
                Telefon: +49(0)000 - 000000 - 0 
                <br />
                Telefax: +49(0)000 - 000000 - 99
                <br />
                <br />
                info@firma.example
                <br />
                http://www.firma.example
                <br />
                <br />
                <br />
                Unternehmenssitz: Musterstadt
                <br />
                <br />
                USt-IdNr.: DE000000000
                <br />
                Registergericht: Amtsgericht Musterstadt
                <br />
                Registernummer: HRB 00000
                <br />
                <br />
                Industrie- und Handelskammer zu Musterstadt
                <br />
                Mitgliedsnummer: 00000000
                <br />
                <br />
                Vertretungsberechtige Geschäftsführer:<br />
                Max Mustermann, Erika Musterfrau
                <br />
                <br />
                Inhaltlich Verantwortlicher: Max Mustermann (Anschrift s.o.)
                <br />
                <br />
                <br />
                </body>
                </html>");
            // Setting Source is what makes the web view render the markup.
            wvInhalt.Source = htmlTest;
        }

        /// <summary>
        /// async void because it is an event handler; awaiting PopAsync returns to the previous
        /// page.
        /// </summary>
        async void PfeilLinks_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
