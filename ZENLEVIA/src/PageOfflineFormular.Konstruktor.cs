/*
 * Sets up the offline form page: once the XAML is loaded, it titles the page, empties its toolbar
 * and gives each of the three list views a cell template. Two templates come from helper methods
 * of this partial class. The article list's template is built inline as a two-row grid holding an
 * image and four bound labels.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
	public partial class PageOfflineFormular : ContentPage
	{
        /// <summary>
        /// Builds the page and sets the item templates of the three lists on every construction.
        /// </summary>
        public PageOfflineFormular ()
		{
            // This must run first, because it loads the XAML and fills the named list fields that
            // the lines below assign templates to.
            InitializeComponent();

            this.Title = "Formular";
            // Removes any toolbar items already present, such as those declared in XAML, so the
            // page starts with an empty toolbar.
            ToolbarItems.Clear();
            lvDienstleistungen.ItemTemplate = CreatePositionItemTemplate();
            lvMitarbeiter.ItemTemplate = CreatePersonalTemplate();

            // The factory runs for each created cell, so every row gets its own grid and controls.
            // Each binding is resolved by property name against that row's item.
            this.lvArtikel.ItemTemplate = new DataTemplate(() =>
            {
                Grid horizontalStackLayout = new Grid()
                {
                    Margin = new Thickness(10, 4, 10, 4)
                };

                horizontalStackLayout.RowDefinitions.Add(
                      new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
                  );

                horizontalStackLayout.RowDefinitions.Add(
                      new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
                  );

                // The columns are a fixed 70 units for the image, an auto-sized column for
                // quantity and unit, and the rest of the width for the name and number text.
                horizontalStackLayout.ColumnDefinitions.Add(
                     new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) }
                 );

                horizontalStackLayout.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) }
                );

                horizontalStackLayout.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                );

                Image productImage = new Image
                {
                    Margin = new Thickness(0)
                };
                Grid.SetRow(productImage, 0);
                Grid.SetColumn(productImage, 0);
                // The image takes the first column beside both text rows.
                Grid.SetRowSpan(productImage, 3);
                productImage.SetBinding(Image.SourceProperty, new Binding("Bild"));

                Label amountLabel = new Label
                {
                    FontSize = (Device.GetNamedSize(NamedSize.Body, typeof(Label))),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    Margin = new Thickness(0)
                    
                };
                // Quantity sits above its unit in the auto column, so that column grows to fit the
                // wider of the two texts.
                Grid.SetRow(amountLabel, 0);
                Grid.SetColumn(amountLabel, 1);
                amountLabel.SetBinding(Label.TextProperty, new Binding("Menge"));

                Label amountUnitLabel = new Label
                {
                    FontSize = (Device.GetNamedSize(NamedSize.Body, typeof(Label))),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    Margin = new Thickness(0)
                    
                };
                Grid.SetRow(amountUnitLabel, 1);
                Grid.SetColumn(amountUnitLabel, 1);
                amountUnitLabel.SetBinding(Label.TextProperty, new Binding("Mengeneinheit"));

                Label productLabel = new Label
                {
                    FontSize = (Device.GetNamedSize(NamedSize.Body, typeof(Label))),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    Margin = new Thickness(0)
                };
                // The name goes on the first row and the combined number and EAN on the second,
                // both in the star column that takes the remaining width.
                Grid.SetRow(productLabel, 0);
                Grid.SetColumn(productLabel, 2);
                productLabel.SetBinding(Label.TextProperty, new Binding("Bezeichnung"));

                Label numberEanLabel = new Label
                {
                    FontSize = (Device.GetNamedSize(NamedSize.Body, typeof(Label))),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    Margin = new Thickness(0)
                };
                Grid.SetRow(numberEanLabel, 1);
                Grid.SetColumn(numberEanLabel, 2);
                numberEanLabel.SetBinding(Label.TextProperty, new Binding("NummerUndEan"));


                // Row and column were set as attached properties before the Add calls, so their
                // order here only sets the drawing order, not where each child is placed.
                horizontalStackLayout.Children.Add(productImage);
                horizontalStackLayout.Children.Add(amountLabel);
                horizontalStackLayout.Children.Add(amountUnitLabel);
                horizontalStackLayout.Children.Add(productLabel);
                horizontalStackLayout.Children.Add(numberEanLabel);

                // Wraps the grid in a ViewCell, the cell type that the ListView takes from its
                // template.
                return new ViewCell { View = horizontalStackLayout };
            });

        }
	}
}
