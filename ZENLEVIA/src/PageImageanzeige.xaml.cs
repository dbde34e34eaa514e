/*
 * Full-screen viewer for one appointment's photos. The constructor only stores the appointment and
 * start index, and the first OnAppearing hands the base64 photo list and that index to the list
 * control ilListe before drawing the image. Swipes shift the control's selected index and redraw,
 * and the back arrow pops the page.
 */
using System;
using Xamarin.Forms;

using SQLite;

namespace ZENLEVIA
{
  [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
  public partial class PageImageanzeige : ContentPage
  {

    private clDaten.clTermin Termin;
    private int ImageIndex;


    /// <summary>
    /// OnAppearing can run again when the page reappears, so this flag lets the list and start
    /// index load only once and keeps the index the user last swiped to.
    /// </summary>
    bool BilderGeladen;

    SQLiteConnection _connection;

    public PageImageanzeige(clDaten.clTermin Termin, int ImageIndex)
    {
      InitializeComponent();

      // Auf diese Weise die Titelleiste verstecken
      NavigationPage.SetHasNavigationBar(this, false);

      this.Termin = Termin;
      this.ImageIndex = ImageIndex;
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();


      if (!BilderGeladen)
      {
        BilderGeladen = true;
        ilListe.Base64ImageListe = Termin.FotosBase64ImageListe;
        ilListe.SelectedImageIndex = ImageIndex;
        BildAnzeigen();
      }
    }

    private async void PfeilLinks_Clicked(object sender, EventArgs e)
    {
      await Navigation.PopAsync();
    }



    private void ShowLoading(string Text)
    {
      MyLoadingText.Text = Text;
      MyLoadingView.IsVisible = true;
      MyActivityIndicator.IsRunning = true;
    }


    private void HideLoading()
    {
      MyActivityIndicator.IsRunning = false;
      MyLoadingView.IsVisible = false;
    }

    private void BildAnzeigen()
    {
      try
      {
        // If GetImageSource throws, the exception is swallowed and imgBild keeps its previous
        // source.
        imgBild.Source = ilListe.GetImageSource();
      }
      catch
      {

      }
    }


    private void SwipeGestureRecognizer_Left_Swiped(object sender, SwipedEventArgs e)
    {
      // A left swipe moves to the following image; any range limits on the index are left to the
      // control.
      ilListe.SelectedImageIndex++;
      BildAnzeigen();
    }


    private void SwipeGestureRecognizer_Right_Swiped(object sender, SwipedEventArgs e)
    {
      ilListe.SelectedImageIndex--;
      BildAnzeigen();
    }


    private void Imagelist_Clicked(object sender, EventArgs e)
    {
      if (sender is Controls.ViewHImagelist s)
      {
        BildAnzeigen();
      }
    }
  }
}
