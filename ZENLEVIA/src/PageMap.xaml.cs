/*
 * Shows a Mapsui map with markers and, when enabled, a detail strip for the tapped marker. The
 * public methods set the home view and add pin, label or circle layers, each built from one point
 * projected to spherical Mercator. Pin layers can carry a clTag with their icon, colours and a
 * caller object. When PinTappedAktivieren is true, OnAppearing hooks the map's Info event so that
 * PinTapped fills the bottom grid from that tag. After the page is popped,
 * WurdeUebernehmenGeklickt and GetLastTag report whether the check button was pressed and which
 * marker was shown last.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using ZENLEVIA.Controls;

using ZXing;

using Mapsui;
using Mapsui.Projection;
using Mapsui.UI;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Geometries;
using Mapsui.Widgets;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageMap : ContentPage
    {
        /// <summary>
        /// Placed in the star row of ContentGrid, so it takes all height not used by the strip
        /// below it.
        /// </summary>
        private MapsUIView mapControl = new MapsUIView();
        /// <summary>
        /// Bottom strip in the Auto row. It is hidden at start and shown or hidden by PinTapped, so
        /// the map fills the page until a tagged pin is tapped.
        /// </summary>
        private StackLayout sl = new StackLayout();
        /// <summary>
        /// Detail grid inside sl with columns 100, star and 40 and two rows of 40. PinTapped clears
        /// and refills it on each tagged tap.
        /// </summary>
        private Grid gd;

        /// <summary>
        /// Set to the tag of the last tapped tagged layer. It is reset to null when a tap hits no
        /// layer or a layer without a clTag.
        /// </summary>
        private clTag LastTag;

        /// <summary>
        /// true: Es wird eine Liste der Kunden und Objekte erstellt
        ///       Rückgabe des letzten Kunden zum bearbeiten oder löschen einer Meldung
        /// false: Es wird nur die Karte mit dem Objekt angezeigt
        /// </summary>
        public bool PinTappedAktivieren;

        /// <summary>
        /// Der Anwender hat den Button rechts oben im Kunden/Objekt Feld geklickt.
        /// Dadurch ist die Karte geschlossen worden und die Meldung soll damit aufgerufen werden. 
        /// </summary>
        public bool WurdeUebernehmenGeklickt = false;

        /// <summary>
        /// Builds the layout in code: the existing definitions are cleared so that ContentGrid has
        /// exactly one column and two rows, with the map above and the hidden strip below.
        /// </summary>
        public PageMap(bool PinTappedAktivieren = false)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.PinTappedAktivieren = PinTappedAktivieren;

            ContentGrid.ColumnDefinitions.Clear();
            ContentGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Star });
            
            ContentGrid.RowDefinitions.Clear();
            ContentGrid.RowDefinitions.Add( new RowDefinition { Height = GridLength.Star });
            ContentGrid.RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto });
            ContentGrid.Children.Add(mapControl, 0, 0);
            sl.IsVisible = false;
            ContentGrid.Children.Add(sl, 0, 1);

            gd = new Grid();
            gd.ColumnDefinitions.Clear();
            gd.ColumnDefinitions.Add(new ColumnDefinition() { Width = 100 });
            gd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            gd.ColumnDefinitions.Add(new ColumnDefinition() { Width = 40 });
            gd.RowDefinitions.Clear();
            gd.RowDefinitions.Add(new RowDefinition() { Height = 40 });
            gd.RowDefinitions.Add(new RowDefinition() { Height = 40 });
            sl.Children.Add(gd);

        }

        protected override void OnAppearing()
        {
            // The handler is attached only when the flag is set and the native control already
            // exists; otherwise taps are never reported to PinTapped.
            if (PinTappedAktivieren && mapControl.Control != null)
            {
                mapControl.Control.Info += PinTapped;
            }

            base.OnAppearing();
        }

        private async void PfeilLinks_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Only stores a Home delegate; the map moves when it invokes its home action. Zoom is used
        /// as an index into NativeMap.Resolutions.
        /// </summary>
        public void SetStartpunkt(double longitude, double latitude, int Zoom)
        {
            // An exact 0/0 pair is treated as no position and replaced by the fixed default
            // coordinates.
            if (longitude == 0 && latitude == 0)
            {
                // Standort = Kalkum
                latitude = 51.2192837517419;
                longitude = 6.945823375;
            }

            var MapMitte = new Mapsui.Geometries.Point(longitude, latitude);
            var SphericalMercatorCoordinate = SphericalMercator.FromLonLat(MapMitte.X, MapMitte.Y);

            // Out-of-range values fall back to 9; for example, Zoom 25 or -1 becomes 9, while 0
            // and 18 are kept.
            if (Zoom<0 || Zoom>18)
            {
                Zoom = 9; // 150 km
            }
            mapControl.NativeMap.Home = n => n.NavigateTo(SphericalMercatorCoordinate, mapControl.NativeMap.Resolutions[Zoom]);

        }

        /// <summary>
        /// Always adds a pin layer. A label layer is added only for a non-empty name, and a clTag
        /// is attached only when Tag is non-null, so untagged pins hide the strip when tapped.
        /// </summary>
        public void AddPinMarker(double longitude, double latitude, string name, enMapPin pin, Mapsui.Styles.Brush BackBrush, Mapsui.Styles.Color ForeColor, Object Tag = null)
        {
            var markerLayerPin = GeneratePinLayer(longitude, latitude, name, pin);
            

            if (Tag != null)
            {
                clTag TagHelper = new clTag();
                TagHelper.pin = pin;
                TagHelper.Bezeichnung = name;
                // FromRgb uses only R, G and B, so any alpha in the Mapsui colours is dropped and
                // the strip colours are opaque.
                TagHelper.BackColor = Xamarin.Forms.Color.FromRgb(BackBrush.Color.R, BackBrush.Color.G, BackBrush.Color.B);
                TagHelper.ForeColor = Xamarin.Forms.Color.FromRgb(ForeColor.R, ForeColor.G, ForeColor.B);
                TagHelper.Tag = Tag;
                markerLayerPin.Tag = TagHelper;
            }

            // Marks the layer as queryable so that map Info events can report it as
            // args.MapInfo.Layer.
            markerLayerPin.IsMapInfoLayer = true;
            mapControl.NativeMap.Layers.Add(markerLayerPin);


            // A null name is not equal to string.Empty, so it still produces a label layer. The
            // label layer has no Tag, so a tap reported on it hides the strip.
            if (name != string.Empty)
            {
                var markerLayerLabel = GenerateLabelLayer(longitude, latitude, name, BackBrush, ForeColor);
                markerLayerLabel.IsMapInfoLayer = true;
                mapControl.NativeMap.Layers.Add(markerLayerLabel);
            }

        }

        /// <summary>
        /// PinTapped also builds the strip icon's resource name from these value names.
        /// </summary>
        public enum enMapPin
        {
            MapPinRed,
            MapPinBlue,
            MapPinGreen
        }

        /// <summary>
        /// Data attached to a pin layer's Tag and read back in PinTapped. The colours are stored as
        /// Xamarin colours for the Forms labels.
        /// </summary>
        public class clTag
        {
            public enMapPin pin;
            public string Bezeichnung = string.Empty;
            public Xamarin.Forms.Color BackColor;
            public Xamarin.Forms.Color ForeColor;
            public object Tag;
        }



        private ILayer GeneratePinLayer(double longitude, double latitude, string MarkerName, enMapPin pin)
        {
            // For the name "A", this gives "pinA", and the label layer gets "lblA". Names are not
            // checked for duplicates.
            var layerName = "pin" + MarkerName;
            var markerLayer = new Layer(layerName)
            {
                Name = layerName,
                DataSource = new MemoryProvider(GetIconFeatures(longitude, latitude)),
                Style = CreateBitmapStyle(pin)
            };

            return markerLayer;
        }


        private ILayer GenerateLabelLayer(double longitude, double latitude, string MarkerName, Mapsui.Styles.Brush BackBrush, Mapsui.Styles.Color ForeColor)
        {
            var layerName = "lbl" + MarkerName;
            var markerLayer = new Layer(layerName)
            {
                Name = layerName,
                DataSource = new MemoryProvider(GetIconFeatures(longitude, latitude)),
                Style = CreateLabelStyle(MarkerName, BackBrush, ForeColor)
            };

            return markerLayer;
        }

        public void AddKreisMarker(double longitude, double latitude, string name, Mapsui.Styles.Color color)
        {
            var markerLayerKreis = GenerateKreisLayer(longitude, latitude, name, color);
            markerLayerKreis.IsMapInfoLayer = true;
            mapControl.NativeMap.Layers.Add(markerLayerKreis);
        }

        /// <summary>
        /// Uses the marker name unprefixed as the layer name. A SymbolStyle without a bitmap is
        /// drawn at scale 0.8 with the given fill and a black outline of width 1.
        /// </summary>
        private ILayer GenerateKreisLayer(double longitude, double latitude, string MarkerName, Mapsui.Styles.Color color)
        {
            var layerName = MarkerName;
            var markerLayer = new Layer(layerName)
            {
                Name = layerName,
                DataSource = new MemoryProvider(GetIconFeatures(longitude, latitude)),
                Style = new SymbolStyle
                {
                    SymbolScale = 0.8,
                    Fill = new Mapsui.Styles.Brush(color),
                    Outline = { Color = Mapsui.Styles.Color.Black, Width = 1 }
                }
            };
            return markerLayer;
        }

        /// <summary>
        /// Projects the longitude/latitude pair with SphericalMercator and wraps it as the single
        /// feature of a new collection. Each layer gets its own collection.
        /// </summary>
        private Features GetIconFeatures(double longitude, double latitude)
        {
            var features = new Features();
            var iconFeature = new Feature();

            var marker = new Mapsui.Geometries.Point(longitude, latitude);
            iconFeature.Geometry = SphericalMercator.FromLonLat(marker.X, marker.Y);
            features.Add(iconFeature);

            return features;
        }



        /// <summary>
        /// The resource name comes from the enum name, so each enMapPin value needs an embedded
        /// image named exactly like it, e.g. MapPinRed gives ZENLEVIA.Images.MapPinRed.png.
        /// </summary>
        private SymbolStyle CreateBitmapStyle(enMapPin pin)
        {
            // Standard BitmapStyle can have an offset:
            var PinName = "ZENLEVIA.Images." + pin.ToString() + ".png";

            // A new bitmap is registered on every call, so each pin added gets its own registry
            // id.
            var bitmapId = GetBitmapIdForEmbeddedResource(PinName);
            var scale = 176;
            // With scale 176, the offset is (0, 88); only the vertical position of the symbol is
            // shifted.
            return new SymbolStyle
            {
                BitmapId = bitmapId,
                SymbolScale = 0.2,
                SymbolOffset = new Offset(0, scale * 0.5)
            };
        }

        /// <summary>
        /// Draws the name centred on the point, moved by (0, -40), with the given background brush
        /// and text colour.
        /// </summary>
        private LabelStyle CreateLabelStyle(string Bezeichnung, Mapsui.Styles.Brush bc, Mapsui.Styles.Color fc)
        {
            return new LabelStyle
            {
                Text = Bezeichnung,
                HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center,
                Offset = new Offset(0, -40),
                BackColor = bc,
                ForeColor = fc
            };
        }

        /// <summary>
        /// Reads the named embedded resource from the assembly that defines this page and registers
        /// the stream in BitmapRegistry. The returned id is used as the BitmapId.
        /// </summary>
        private int GetBitmapIdForEmbeddedResource(string imagePath)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            var image = assembly.GetManifestResourceStream(imagePath);
            return BitmapRegistry.Instance.Register(image);
        }

        private void PinTapped(object sender, MapInfoEventArgs args)
        {
            // The flag is checked again here, so clearing it after the handler is attached stops
            // any reaction to taps.
            if (!PinTappedAktivieren)
            {
                return;
            }

            // A tap on empty map hides the strip and forgets the last marker.
            if (args.MapInfo.Layer == null)
            {
                sl.IsVisible = false;
                LastTag = null;
                return;
            }
            if (args.MapInfo.Layer.Tag is clTag)
            {
                clTag tag = args.MapInfo.Layer.Tag as clTag;
                

                // Removes the previous marker's views before the grid is refilled.
                gd.Children.Clear();

                LastTag = tag;
                // Only a clKundeObjekt fills the grid. With any other Tag object, LastTag is still
                // set and the strip is shown empty.
                if (tag.Tag is clDaten.clKundeObjekt)
                {
                    // Column 0, row 0: distance text in the pin's colours, in micro size and
                    // truncated at the end.
                    var lbl1 = new Label() { Text = (tag.Tag as clDaten.clKundeObjekt).Entfernung, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = tag.ForeColor, BackgroundColor = tag.BackColor
                        , FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                        , HorizontalOptions =  LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation};
                    gd.Children.Add(lbl1, 0, 0);

                    // Column 0, row 1: the pin icon, loaded from the same resource name scheme as
                    // CreateBitmapStyle.
                    var image1 = new Image { Source = ImageSource.FromResource("ZENLEVIA.Images." + tag.pin.ToString() + ".png", System.Reflection.Assembly.GetExecutingAssembly()), HeightRequest = 20, WidthRequest = 20 };
                    gd.Children.Add(image1, 0, 1);

                    // Column 1 across both rows: name and address text, which fills the star
                    // column.
                    var lbl2 = new Label() { Text = (tag.Tag as clDaten.clKundeObjekt).BezeichnungUndAdresse, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center
                        , FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        , HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center};
                    gd.Children.Add(lbl2, 1, 0);
                    Grid.SetRowSpan(lbl2, 2);

                    // Column 2 across both rows: the check button. A new button is created on each
                    // tap, so the handler is attached to a fresh instance.
                    var imgbtn = new ImageButton { Source = ImageSource.FromResource("ZENLEVIA.Images.Checked.png", System.Reflection.Assembly.GetExecutingAssembly()), HeightRequest = 36, WidthRequest = 36, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                    gd.Children.Add(imgbtn, 2, 0);
                    Grid.SetRowSpan(imgbtn, 2);

                    imgbtn.Clicked += Imgbtn_Clicked;

                }
                sl.IsVisible = true;
            }
            else
            {
                sl.IsVisible = false;
                LastTag = null;
            }

        }

        /// <summary>
        /// Sets the flag before popping, so code that reads it after the page closes sees true
        /// together with GetLastTag.
        /// </summary>
        private async void Imgbtn_Clicked(object sender, EventArgs e)
        {
            WurdeUebernehmenGeklickt = true;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Returns null if no tagged pin was tapped or the last tap cleared the selection.
        /// </summary>
        public clTag GetLastTag()
        {
            return LastTag;
        }
    }
}
