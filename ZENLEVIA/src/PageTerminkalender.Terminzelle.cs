/*
 * Builds in code the list cell for one appointment: a two-column grid with customer, job type,
 * service and item on the left, and date, time, hours, two image buttons and a colored status bar
 * on the right. Every text, icon and status color comes from a binding path on the cell's binding
 * context, so the cell holds no data of its own. Each helper returns one element with its grid row
 * and column already set, so the caller only adds it to a grid's Children.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    public partial class PageTerminkalender : ContentPage
    {
        private ViewCell CreateTerminCell()
        {
            Color blau = Color.FromHex("#263286");
            double bodySize = Device.GetNamedSize(NamedSize.Body, typeof(Label));

            // The outer grid has one row. The left column is star-sized and takes whatever width
            // the fixed 120-unit right column leaves over.
            var cellGrid = new Grid { Margin = new Thickness(0, 4, 0, 4) };
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });

            // Left part: customer, job type, service and item
            var infoGrid = new Grid { RowSpacing = 2, BackgroundColor = Color.Transparent };
            Grid.SetRow(infoGrid, 0);
            Grid.SetColumn(infoGrid, 0);
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The service row is fixed at 30 units and its label truncates at the tail, keeping
            // long service names on one line. The item row is star-sized and takes the remaining
            // height, where its label wraps up to five lines.
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The frame spans all four rows and both columns. It is added before the icons and
            // labels because later children of a Grid draw on top, so this order keeps it behind
            // them as a shared background.
            var infoFrame = new Frame { BackgroundColor = Color.WhiteSmoke, CornerRadius = 3f, HasShadow = false };
            Grid.SetRow(infoFrame, 0);
            Grid.SetColumn(infoFrame, 0);
            Grid.SetColumnSpan(infoFrame, 2);
            Grid.SetRowSpan(infoFrame, 4);
            infoGrid.Children.Add(infoFrame);

            // Each icon goes into column 0 of the same row index as its label. The 20-unit icon
            // column matches the 20×20 image that CreateIcon builds.
            infoGrid.Children.Add(CreateIcon("KundeObjekt_Bild", 0));

            var lblBezeichnung = new Label
            {
                FontSize = bodySize,
                TextColor = blau,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0)
            };
            Grid.SetRow(lblBezeichnung, 0);
            Grid.SetColumn(lblBezeichnung, 1);
            // The path is resolved against the cell's BindingContext, which is the list item. A
            // missing property leaves the label empty instead of failing.
            lblBezeichnung.SetBinding(Label.TextProperty, "BezeichnungUndAdresse");
            infoGrid.Children.Add(lblBezeichnung);

            infoGrid.Children.Add(CreateIcon("Ausfuehrung_Bild", 1));

            var lblAusfuehrung = new Label
            {
                FontSize = bodySize,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.None,
                Margin = new Thickness(0)
            };
            Grid.SetRow(lblAusfuehrung, 1);
            Grid.SetColumn(lblAusfuehrung, 1);
            lblAusfuehrung.SetBinding(Label.TextProperty, "Ausfuehrung");
            infoGrid.Children.Add(lblAusfuehrung);

            infoGrid.Children.Add(CreateIcon("Dienstleistung_Bild", 2));

            var lblDienstleistung = new Label
            {
                FontSize = bodySize,
                TextColor = blau,
                FontAttributes = FontAttributes.None,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0)
            };
            Grid.SetRow(lblDienstleistung, 2);
            Grid.SetColumn(lblDienstleistung, 1);
            lblDienstleistung.SetBinding(Label.TextProperty, "Dlg_Bezeichnung");
            infoGrid.Children.Add(lblDienstleistung);

            infoGrid.Children.Add(CreateIcon("Position_Bild", 3));

            var lblPosition = new Label
            {
                FontSize = bodySize,
                TextColor = blau,
                FontAttributes = FontAttributes.None,
                MaxLines = 5,
                Margin = new Thickness(0)
            };
            Grid.SetRow(lblPosition, 3);
            Grid.SetColumn(lblPosition, 1);
            lblPosition.SetBinding(Label.TextProperty, "Pos_Bezeichnung");
            infoGrid.Children.Add(lblPosition);

            cellGrid.Children.Add(infoGrid);

            // Right part: date, time, hours, buttons and status
            var terminGrid = new Grid { RowSpacing = 2, BackgroundColor = Color.Transparent };
            Grid.SetRow(terminGrid, 0);
            Grid.SetColumn(terminGrid, 1);
            terminGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            terminGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            terminGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row 3 is fixed at 40 units to match the button stack's HeightRequest and the 40×40
            // buttons that CreateImageButton returns.
            terminGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            terminGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            terminGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // This frame spans all five rows and sits behind the labels, buttons and status bar
            // added after it.
            var terminFrame = new Frame { BackgroundColor = Color.WhiteSmoke, CornerRadius = 3f, HasShadow = false };
            Grid.SetRow(terminFrame, 0);
            Grid.SetColumn(terminFrame, 0);
            Grid.SetRowSpan(terminFrame, 5);
            Grid.SetColumnSpan(terminFrame, 1);
            terminGrid.Children.Add(terminFrame);

            // Each label's row is set inside CreateTerminLabel, so the add order here does not
            // affect placement. Hours is added before time, yet the display still reads date,
            // time, hours from top to bottom (rows 0, 1, 2).
            terminGrid.Children.Add(CreateTerminLabel("TerminFormatiert", 0, FontAttributes.Bold, blau, bodySize));
            terminGrid.Children.Add(CreateTerminLabel("StundenFormatiert", 2, FontAttributes.None, blau, bodySize));
            terminGrid.Children.Add(CreateTerminLabel("Uhrzeit", 1, FontAttributes.None, blau, bodySize));

            var buttonStack = new StackLayout
            {
                BackgroundColor = Color.WhiteSmoke,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(buttonStack, 3);
            Grid.SetColumn(buttonStack, 0);

            ImageButton btnDetails = CreateImageButton("ZENLEVIA.Images.info_button.png");
            // Handlers are attached to each cell that the template creates. Every button carries
            // its own item as CommandParameter, set by CreateImageButton.
            btnDetails.Clicked += Details_Clicked;
            buttonStack.Children.Add(btnDetails);

            ImageButton btnDatumZeit = CreateImageButton("ZENLEVIA.Images.Kalender_01_blau.png");
            btnDatumZeit.Clicked += DatumZeit_Clicked;
            buttonStack.Children.Add(btnDatumZeit);

            terminGrid.Children.Add(buttonStack);

            var statusStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            // Row 4 is star-sized. VerticalOptions End pins the status bar to the bottom of
            // whatever height is left.
            Grid.SetRow(statusStack, 4);
            Grid.SetColumn(statusStack, 0);
            // The background comes from StatusColor and the text color from StatusTextColor. Both
            // change together with the item's status text.
            statusStack.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");

            var lblStatus = new Label
            {
                FontSize = bodySize,
                FontAttributes = FontAttributes.None,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblStatus.SetBinding(Label.TextProperty, "StatusText");
            lblStatus.SetBinding(Label.TextColorProperty, "StatusTextColor");
            statusStack.Children.Add(lblStatus);

            terminGrid.Children.Add(statusStack);

            cellGrid.Children.Add(terminGrid);

            return new ViewCell { View = cellGrid };
        }

        /// <summary>
        /// bildPfad is a binding path, not a file name, so each row's icon comes from an image
        /// source property on its item. The EndAndExpand option pushes the image to the right edge
        /// of its column.
        /// </summary>
        private static StackLayout CreateIcon(string bildPfad, int row)
        {
            var stack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(stack, row);
            Grid.SetColumn(stack, 0);

            var image = new Image { Aspect = Aspect.AspectFit, HeightRequest = 20, WidthRequest = 20 };
            image.SetBinding(Image.SourceProperty, bildPfad);
            stack.Children.Add(image);

            return stack;
        }

        /// <summary>
        /// Builds a centered, tail-truncated label bound to pfad and already placed in column 0 at
        /// the given row. This lets the date, time and hours labels differ only in path, row and
        /// font attributes.
        /// </summary>
        private static Label CreateTerminLabel(string pfad, int row, FontAttributes attributes, Color textColor, double fontSize)
        {
            var label = new Label
            {
                FontSize = fontSize,
                TextColor = textColor,
                FontAttributes = attributes,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            label.SetBinding(Label.TextProperty, pfad);
            return label;
        }

        /// <summary>
        /// The resource name is passed to ImageResourceExtension, and the result is cast to
        /// ImageSource. The cast throws if ProvideValue returns any other type.
        /// </summary>
        private static ImageButton CreateImageButton(string resource)
        {
            var button = new ImageButton
            {
                Source = (ImageSource)new ImageResourceExtension { Source = resource }.ProvideValue(null),
                BackgroundColor = Color.WhiteSmoke,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.Fill,
                HeightRequest = 40,
                WidthRequest = 40
            };
            // The path "." binds the parameter to the binding context itself, so the button
            // carries the whole appointment item rather than one of its properties.
            button.SetBinding(ImageButton.CommandParameterProperty, ".");
            return button;
        }
	}
}
