/*
 * Shows the Pos_Metafile string of the clTermin passed to the constructor in the mfViewer control,
 * on a page without a navigation bar, and pops back to the previous page when the left arrow is
 * clicked.
 */
using ZENLEVIA.Controls;
using static ZENLEVIA.clDaten;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePositionstext : ContentPage
    {
        #region Member-Variablen

        clDaten.clTermin Termin;

        #endregion

        #region Konstruktoren

        public PagePositionstext(clDaten.clTermin Termin)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            this.Termin = Termin;

            // The viewer takes a list of metafile strings, so the single metafile is wrapped in a
            // one-element list.
            mfViewer.MetafilesAsString = new List<string>() { Termin.Pos_Metafile };
        }

        #endregion

        #region Events

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        #endregion
    }
}
