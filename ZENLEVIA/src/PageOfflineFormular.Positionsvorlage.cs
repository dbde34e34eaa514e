/*
 * Builds the row template for a list of positions, where each cell is a two-by-two grid of bold
 * white labels bound to an item's Menge, Mengeneinheit, Bezeichnung and Text. CreatePositionLabel
 * supplies each bound label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZENLEVIA
{
    public partial class PageOfflineFormular : ContentPage
    {
        private DataTemplate CreatePositionItemTemplate()
        {
            // The factory runs once per created cell, so every row gets its own grid and labels
            // rather than sharing one view tree.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Margin = new Thickness(10, 4, 10, 4) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Add takes column then row, so quantity and unit stack in the Auto-width left
                // column, while Bezeichnung and Text fill the Star column.
                grid.Children.Add(CreatePositionLabel("Menge"), 0, 0);
                grid.Children.Add(CreatePositionLabel("Mengeneinheit"), 0, 1);
                grid.Children.Add(CreatePositionLabel("Bezeichnung"), 1, 0);
                grid.Children.Add(CreatePositionLabel("Text"), 1, 1);

                return new ViewCell { View = grid };
            });
        }

        private static Label CreatePositionLabel(string bindingPath)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0)
            };
            // The path is resolved against the cell's BindingContext, which is the list item the
            // row displays.
            label.SetBinding(Label.TextProperty, bindingPath);
            return label;
        }
    }
}
