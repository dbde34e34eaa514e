using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PagePersonalUebersicht : ContentPage
	{
		private bool doSearchBarEvent = true;
		private string sort = "AbisZ";

		public PagePersonalUebersicht ()
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar (this, false);

			PersonallisteFuellen ();
		}

		/// <summary>
		/// automatisch ausgeführte Funktion, wenn auf dem Pfeil links oben bei der Mitarbeiter-Übersicht draufgeklickt wird
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void PfeilLinks_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		/// <summary>
		/// Ladebildschirm mit Text anzeigen
		/// </summary>
		/// <param name="Text"></param>
		private void ShowLoading(string Text)
		{
			MyLoadingText.Text = Text;
			MyLoadingView.IsVisible = true;
			MyActivityIndicator.IsRunning = true;
		}

		/// <summary>
		/// Ladebildschirm ausblenden
		/// </summary>
		private void HideLoading()
		{
			MyActivityIndicator.IsRunning = false;
			MyLoadingView.IsVisible = false;
		}

		/// <summary>
		/// automatisch ausgeführte Funktion, wenn auf einen Mitarbeiter in der Liste geklickt wird
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lvPersonal_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			Personal p = e.Item as Personal;
			if (p == null) { return; }
			DetailsAnzeigen(p);
		}

		/// <summary>
		/// Detailseite zu einem Mitarbeiter anzeigen
		/// </summary>
		/// <param name="cm"></param>
		private async void DetailsAnzeigen(object cm)
		{
			if (cm == null) { return; }
			// Also rejects objects that are not Personal, because the parameter is typed as
			// object.
			if ((cm as Personal) == null) { return; }

			//Details des MA anzeigen
			Page pagePersonalDetails = new PagePersonaldetails(((Personal)cm).Personal_id);
			await Navigation.PushAsync(pagePersonalDetails);
		}

		/// <summary>
		/// automatisch ausgeführte Funktion, wenn in der Sucheingabe ein Zeichen verändert wird
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Guards against re-entry while the list is being refilled; the flag is cleared only
			// for the duration of the refill.
			if (doSearchBarEvent == false) { return; }
			doSearchBarEvent = false;
			PersonallisteFuellen(e.NewTextValue);
			doSearchBarEvent = true;
		}

		/// <summary>
		/// Sortierung von A-Z
		/// </summary>
		/// <param name="x">Personal</param>
		/// <param name="y">Personal</param>
		/// <returns></returns>
		private int PersonalNameSort(Personal x, Personal y)
		{
			// Throws if a Bezeichnung is null; the comparison is culture-sensitive, so order
			// follows the device's culture.
			return x.Bezeichnung.CompareTo(y.Bezeichnung);
		}

		/// <summary>
		/// Sortierung nach dem Personalnummer (klein => groß)
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		private int PersonalNummerSort(Personal x, Personal y)
		{
			return x.Nummer.CompareTo(y.Nummer);
		}

		/// <summary>
		/// Personalliste mit Suche anzeigen
		/// </summary>
		/// <param name="SearchText"></param>
		private void PersonallisteFuellen(string SearchText = null)
		{
			// Clearing the source first makes the ListView drop its old rows before the new list
			// is assigned.
			lvPersonal.ItemsSource = null;

			List<Personal> ListPersonal = new List<Personal>();
			// Every refill reads the whole Personal table again and filters in memory, so each
			// keystroke costs one full query.
			List<Personal> PersonalList = DependencyService.Get<ISQLiteDb>().GetSyncConnection().Query<Personal>("select * from Personal");

			foreach(var MA in PersonalList)
			{
				// An empty or whitespace-only search shows every entry, which is also the state
				// after the constructor's call without text.
				if (string.IsNullOrWhiteSpace(SearchText))
				{
					ListPersonal.Add(MA);
				}
				else if (MA.Nummer.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 || MA.Bezeichnung.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					ListPersonal.Add(MA);
				}
			}

			// Any value other than "AbisZ" sorts by staff number, so the 0-9 button only has to
			// set some other string.
			if(sort == "AbisZ")
			{
				//Liste nach Namen Sortieren
				ListPersonal.Sort(PersonalNameSort);
			}
			else
			{
				//Liste nach Nummer Sortieren
				ListPersonal.Sort(PersonalNummerSort);
			}
						

			lvPersonal.ItemsSource = ListPersonal;
		}

		/// <summary>
		/// automatisch ausgeführte Funktion, wenn auf das Suchsymbol A-Z geklickt wird
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnAbisZ_Clicked(object sender, EventArgs e)
		{
			sort = "AbisZ";
			// Passes the current search text so that switching the sort order keeps the filter.
			PersonallisteFuellen(sbSuche.Text);
		}

		/// <summary>
		/// automatisch ausgeführte Funktion, wenn auf das Suchsymbol 0-9 geklickt wird
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btn1bis9_Clicked(object sender, EventArgs e)
		{
			sort = "1bis9";
			PersonallisteFuellen(sbSuche.Text);
		}
	}
}
