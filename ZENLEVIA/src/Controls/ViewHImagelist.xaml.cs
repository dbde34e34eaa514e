/*
 * Turns a bound list of Base64-encoded images into clickable image buttons inside slAnlagen and
 * tracks which one is selected. Assigning Base64ImageListe reaches OnPropertyChanged, which
 * rebuilds the buttons through ListeFuellen, and each button carries its position in its ClassId.
 * A click turns that ClassId back into an index, stores it through SelectedImageIndex, which
 * clamps it and repaints the borders, and then raises ImageClicked. Callers read the choice
 * through GetSelectedImageIndex or GetImageSource, which decodes the chosen entry again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewHImagelist : ContentView
    {
        /// <summary>
        /// -1 means no image is selected; it is the value whenever the list is null or empty.
        /// </summary>
        int _SelectedImageIndex = -1;

        #region Events
        /// <summary>
        /// Raised only after SelectedImageIndex has been updated, so handlers can already read the
        /// new selection.
        /// </summary>
        public event EventHandler ImageClicked;
        #endregion

        #region Properties
        /// <summary>
        /// BindingContext des Hauptviewes zum Binden der Elemente
        /// </summary>
        public object ParentBindingContext
        {
            get { return GetValue(ParentBindingContextProperty); }
            set { SetValue(ParentBindingContextProperty, value); }
        }

        /// <summary>
        /// Gibt den Index auf das im Control aktuell ausgewählte Image zurück
        /// </summary>
        public int SelectedImageIndex
        {
            get { return _SelectedImageIndex; }
            set
            {
                // Clamping: a null or empty list forces -1, and with a list of 3 entries both -1
                // and 5 are sent back through this setter as 0. Each call ends by recolouring the
                // borders.
                _SelectedImageIndex = value;

                if(Base64ImageListe == null)
                {
                    _SelectedImageIndex = -1;
                }
                else if( Base64ImageListe.Count == 0)
                {
                    _SelectedImageIndex = -1;
                }
                else if( SelectedImageIndex < 0 )
                {
                    SelectedImageIndex = 0;
                }
                else if (SelectedImageIndex > Base64ImageListe.Count - 1)
                {
                    SelectedImageIndex = 0;
                }              
                AktivesImageMarkieren();
            }
        }

        /// <summary>
        /// Gibt den Imagesource auf das im Control aktuell ausgewählte Image zurück
        /// </summary>
        /// <returns></returns>
        public ImageSource GetImageSource()
        {
            if( SelectedImageIndex < 0)
            {
                return null;
            }

            try
            {
                // The Base64 text is decoded inside the stream factory, so decoding happens
                // whenever the source opens its stream, not at this call.
                return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Base64ImageListe[SelectedImageIndex])));
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Bindable Property, welches die Base64 Imageliste als Parameter für das Laden übergibt
        /// </summary>
        public List<string> Base64ImageListe
        {
            get { return (List<string>)GetValue(Base64ImageListeProperty); }
            set { SetValue(Base64ImageListeProperty, value); }
        }


        #endregion

        // OnPropertyChanged Event überprüfen, um diversen Instruktionen nachzugehen
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Bildliste neu aufbauen, wenn sich die Base64ImageListe ändert
            if (propertyName == "Base64ImageListe")
            {
                // Runs only when the property itself is set to a different value; changing the
                // contents of the same list object raises nothing here.
                ListeFuellen(Base64ImageListe);
            }
           
        }



        public ViewHImagelist()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindablePropery's für Paraneterübergabe von außen
        /// </summary>
        public static BindableProperty ParentBindingContextProperty = BindableProperty.Create(propertyName: "ParentBindingContext", returnType: typeof(object), declaringType: typeof(ViewHImagelist), defaultValue: null);
        public static readonly BindableProperty Base64ImageListeProperty = BindableProperty.Create(propertyName: "Base64ImageListe", returnType: typeof(List<string>), declaringType: typeof(ViewHImagelist), defaultValue: null);

        private void ListeFuellen(List<string> v)
        {
            // Listenansicht vollständig löschen
            slAnlagen.Children.Clear();

            // The buttons are cleared before these checks, so a null or empty list leaves the view
            // empty.
            if(Base64ImageListe == null) { return; }
            if( Base64ImageListe.Count == 0) { return; }

            var imagegroese = 56;
            var name = "Index_";
            // Counts only buttons that were actually added, so ClassId numbers run 0, 1, 2 …
            // without gaps.
            var counter = 0;

            foreach ( var strimage in Base64ImageListe)
            {
                try
                {
                    var imgsource = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(strimage)));
                    var imgb = new ImageButton
                    {
                        BackgroundColor = Color.White,
                        Source = imgsource,
                        BorderColor = Color.LightGray,
                        BorderWidth = 2,
                        HeightRequest = imagegroese,
                        WidthRequest = imagegroese,
                        Margin = 2,
                        ClassId = name + counter.ToString()
                    };
                    imgb.Clicked += Img_Clicked;

                    slAnlagen.Children.Add(imgb);
                    counter++;
                }
                catch { }
            }
            // SelectedImageIndex is not reset on rebuild, so the previous index is highlighted
            // again if a button with that number exists.
            AktivesImageMarkieren();
        }

        private void Img_Clicked(object sender, EventArgs e)
        {
            if (!(sender is ImageButton img)) return;

            // For ClassId "Index_2" the index comes from the clFunktionen helpers and passes
            // through the setter, which clamps it and repaints the borders.
            SelectedImageIndex = clFunktionen.StringToInt32(clFunktionen.StringToZahlenString(img.ClassId));

            // Event an übergeordneter Ebene weitergeben
            ImageClicked?.Invoke(this, EventArgs.Empty);
        }

        private void AktivesImageMarkieren()
        {
            // aktuell selektierten Link ermitteln
            var aktifimage = "Index_" + SelectedImageIndex.ToString();
            
            foreach (View item in this.slAnlagen.Children)
            {
                if( item is ImageButton)
                {
                    // Exactly one button gets the orange border; every other button is reset to
                    // light gray, which also clears the previous highlight.
                    if( (item as ImageButton).ClassId.Equals(aktifimage))
                    {
                        (item as ImageButton).BorderColor = Color.Orange;
                    }
                    else
                    {
                        (item as ImageButton).BorderColor = Color.LightGray;
                    }
                }
            }
        }

        /// <summary>
        /// gibt den Index des aktuell ausgewählten Bildes zurück => besser als bindable Property
        /// </summary>
        /// <returns></returns>
        public int GetSelectedImageIndex()
        {
            return this.SelectedImageIndex;

        }
        
    }
}
