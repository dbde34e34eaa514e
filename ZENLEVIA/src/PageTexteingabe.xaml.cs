/*
 * A text-entry page with a heading label and an editable text field, plus an arbitrary tag object
 * held for the caller. Callers set the text, heading and tag through the setters, and read the
 * text and tag back with GetText and GetTag. Both buttons only pop the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA {
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageTexteingabe : ContentPage {

        /// <summary>
        /// The page itself never reads this value; it is kept only so GetTag can return it.
        /// </summary>
        object Tag;

        public PageTexteingabe() {
			InitializeComponent ();
            // Hides the bar of the hosting NavigationPage, so the page's own buttons pop it
            // instead.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /* ***************************************************************** */

        private async void PfeilLinks_Clicked(object sender, EventArgs e) {
            await Navigation.PopAsync();
        }

        /* ***************************************************************** */

        private async void Button_Clicked(object sender, EventArgs e) {
            // Does the same as the arrow button; neither handler clears edText, so GetText still
            // returns the typed text after either pops the page.
            await Navigation.PopAsync();
        }

        /* ***************************************************************** */

        public void SetText(string Text) {
            edText.Text = Text;
        }

        /* ***************************************************************** */

        public string GetText() {
            return edText.Text;
        }

        /* ***************************************************************** */

        public void SetTag(object Tag) {
            this.Tag = Tag;
        }

        /* ***************************************************************** */

        public object GetTag() {
            return Tag;
        }

        /* ***************************************************************** */

        public void SetUeberschrift(string Text) {
            lblUeberschrift.Text = Text;
        }

        /* ***************************************************************** */


    }
}
