/*
 * Shows a searchable list of clRow entries under a given title and reports the tapped row back to
 * the caller. The constructor stores the list, builds an item template whose layout depends on the
 * whole list, and binds a copy of that list. Typing in the search bar replaces the item source
 * with a filtered copy while the template stays as it was built. Tapping a row pops this page off
 * the navigation stack and then raises OnSelection with that row, while the back arrow only pops
 * the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZENLEVIA.InfoClass;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageInfo : ContentPage
    {
        /// <summary>
        /// Full list passed to the constructor; the template checks and every search read from it,
        /// and the bound lists only reference its rows.
        /// </summary>
        List<clRow> Uebergabeliste;

        /// <summary>
        /// Raised after a row is tapped and the page has been popped; without a subscriber a tap
        /// only closes the page.
        /// </summary>
        public event ObjectEventHandler OnSelection;
        public delegate void ObjectEventHandler(object sender, RowEventArgs e);
        /// <summary>
        /// Carries the tapped row; Row is null when the tapped item is not a clRow.
        /// </summary>
        public class RowEventArgs : EventArgs
        {
            public clRow Row;
            public RowEventArgs() { }
            public RowEventArgs(clRow Row)
            {
                this.Row = Row;
            }
        }

        public PageInfo(string titel, List<clRow> uebergabeliste, int selectedrowindex)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            lblUeberschrift.Text = titel;
            Uebergabeliste = uebergabeliste;

            // The template must be built before items are bound, and it reads Uebergabeliste, so
            // the field is assigned first.
            TemplateAnlegen();
            InfoListView.ItemsSource = GetRows();


            // A negative index leaves nothing preselected; the row is taken from the original
            // list, which matches because GetRows puts those same references into the bound list.
            if (uebergabeliste.Count > 0)
            {
                if (selectedrowindex >= 0)
                    InfoListView.SelectedItem = uebergabeliste[selectedrowindex];
            }


        }

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void TemplateAnlegen()
        {
            // Both flags are computed once here over the whole list, so later filtering keeps the
            // same columns and labels even if no remaining row has an image or Zusatz.
            bool BildVorhanden = GibtEsEinBildInDenRows();
            bool ZusatzVorhanden = GibtEsEinenZusatzInDenRows();


            var FontSizeInhalt = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            InfoListView.ItemTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    RowSpacing = 2,
                    Margin = new Thickness(0, 4, 0, 4),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                // With an image, the grid gets a fixed 60-unit column 0 for it, and the star
                // column after it takes the remaining width.
                if (BildVorhanden)
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 60 });

                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });


                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });


                int startindex = 0;

                // startindex becomes 1 when an image column exists, so the content stack lands in
                // column 1; without images it stays 0 and the content fills the only column.
                if (BildVorhanden)
                {
                    startindex += 1;
                    var imgStack = new StackLayout()
                    {
                        BackgroundColor = Color.WhiteSmoke,
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                    };

                    var bildimg = new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = 56,
                        HeightRequest = 56,
                    };
                    // The image source is bound to Bild, whereas the decision to add this column
                    // is made from Bildalsbase64.
                    bildimg.SetBinding(Image.SourceProperty, "Bild");

                    imgStack.Children.Add(bildimg);

                    grid.Children.Add(imgStack, 0, 0);


                }

                //Inhaltsbereich
                var stack = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.WhiteSmoke, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 2 };

                Label bezeichnunglabel = new Label
                {
                    TextColor = Color.FromHex("#263286"),
                    FontSize = FontSizeInhalt,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 0, 5, 0)
                };

                bezeichnunglabel.SetBinding(Label.TextProperty, "Bezeichnung");

                stack.Children.Add(bezeichnunglabel);


                Label nummerlabel = new Label
                {
                    TextColor = Color.FromHex("#263286"),
                    FontSize = FontSizeInhalt,
                    FontAttributes = FontAttributes.None,
                    Margin = new Thickness(5, 0, 5, 0)
                };

                nummerlabel.SetBinding(Label.TextProperty, "Nummer");
                stack.Children.Add(nummerlabel);

                // The third label is added to every cell once any row has non-blank Zusatz, so
                // rows without it get an empty label of the same style.
                if (ZusatzVorhanden)
                {
                    Label zusatzlabel = new Label
                    {
                        TextColor = Color.FromHex("#263286"),
                        FontSize = FontSizeInhalt,
                        FontAttributes = FontAttributes.None,
                        Margin = new Thickness(5, 0, 5, 0)

                    };

                    zusatzlabel.SetBinding(Label.TextProperty, "Zusatz");
                    stack.Children.Add(zusatzlabel);
                }


                grid.Children.Add(stack, startindex, 0);



                ViewCell vCell = new ViewCell();

                StackLayout detailStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                detailStack.Children.Add(grid);


                vCell.View = detailStack;


                return vCell;
            });
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change rebuilds the item source from the full list rather than narrowing
            // the current one, so deleting characters widens the result again.
            InfoListView.ItemsSource = GetRows(e.NewTextValue);
        }

        private bool GibtEsEinBildInDenRows()
        {
            bool MindEinBildVorhanden = false;

            foreach (var pRow in Uebergabeliste)
            {
                // Stops at the first row with non-blank Bildalsbase64; a whitespace-only string
                // counts as no image.
                if (!string.IsNullOrWhiteSpace(pRow.Bildalsbase64))
                {
                    MindEinBildVorhanden = true;
                    break;
                }
            }


            return MindEinBildVorhanden;
        }

        private bool GibtEsEinenZusatzInDenRows()
        {
            bool MindEintextVorhanden = false;

            if (Uebergabeliste != null)
            {
                foreach (var pRow in Uebergabeliste)
                {
                    if (!string.IsNullOrWhiteSpace(pRow.Zusatz))
                    {
                        MindEintextVorhanden = true;
                        break;
                    }
                }
            }

            return MindEintextVorhanden;
        }

        private List<clRow> GetRows(string SearchText = null)
        {
            List<clRow> newlist = new List<clRow>();

            // Blank or whitespace search text returns every row in original order; otherwise a row
            // is kept when Nummer or Bezeichnung contains the text ignoring case, e.g. "ab" keeps
            // a row whose Nummer is "XAB12".
            foreach (var pRow in Uebergabeliste)
            {
                if (string.IsNullOrWhiteSpace(SearchText) == true)
                {

                    newlist.Add(pRow);

                }
                else
                {
                    if (pRow.Nummer.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                     pRow.Bezeichnung.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        newlist.Add(pRow);
                    }

                }

            }

            return newlist;
        }

        private async void InfoListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
          
            clRow r = e.Item as clRow;
            // The page is popped before OnSelection fires, so handlers run once this page is
            // already off the navigation stack.
            await Navigation.PopAsync();

            if (OnSelection != null)
            {
                //wenn von Aussen ein die Funktion als Parameter zugewiesen wurde...dann führe das in der Art aus
                OnSelection(this, new RowEventArgs(r));
            }

        }

     
    }
}
