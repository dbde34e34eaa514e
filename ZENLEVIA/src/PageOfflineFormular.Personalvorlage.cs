/*
 * Builds the row template for a list whose items expose a Personal object, showing its picture on
 * the left and its number and description stacked to the right. Each created cell binds to its own
 * item, so the template holds no shared state.
 */
using Xamarin.Forms;

namespace ZENLEVIA {
    public partial class PageOfflineFormular : ContentPage {
        private static DataTemplate CreatePersonalTemplate() {
            // Xamarin.Forms calls this factory once per cell it creates, so every row gets its own
            // grid, image and labels.
            return new DataTemplate(() => {
                var grid = new Grid { Margin = new Thickness(10, 4, 10, 4) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The image column is fixed at 70 units, and the star column gives all remaining
                // width to the text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var bild = new Image { Margin = new Thickness(0) };
                Grid.SetRow(bild, 0);
                Grid.SetColumn(bild, 0);
                Grid.SetRowSpan(bild, 3);
                bild.SetBinding(Image.SourceProperty, "Personal.Bild");
                grid.Children.Add(bild);

                var nummer = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0)
                };
                Grid.SetRow(nummer, 0);
                Grid.SetColumn(nummer, 1);
                // The number sits in the top row, beside the image.
                nummer.SetBinding(Label.TextProperty, "Personal.Nummer");
                grid.Children.Add(nummer);

                var bezeichnung = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0)
                };
                Grid.SetRow(bezeichnung, 1);
                Grid.SetColumn(bezeichnung, 1);
                // The description sits in the second row, directly under the number.
                bezeichnung.SetBinding(Label.TextProperty, "Personal.Bezeichnung");
                grid.Children.Add(bezeichnung);

                // ListView templates must produce a Cell, so the grid is wrapped in a ViewCell.
                return new ViewCell { View = grid };
            });
        }
    }
}
