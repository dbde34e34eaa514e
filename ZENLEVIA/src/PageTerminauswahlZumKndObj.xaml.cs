/*
 * Shows the appointments that share the given appointment's customer, object and execution and
 * fall no later than six days ahead, and can offer them for multi-selection. The constructor sets
 * checkbox state on the shared clDaten.ListeTermine, filters it once into TermineZurAuswahl, then
 * binds a sorted copy to the list view. In multi-select mode, taps and the all-on/all-off buttons
 * toggle Checked and rebind. The caller reads SollenTermineUebernommenWerden and
 * GetTermineDerAuswahl after the page is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageTerminauswahlZumKndObj : ContentPage
	{
		/// <summary>
		/// The reference appointment: its customer, object and execution values are the filter
		/// keys.
		/// </summary>
		clDaten.clTermin Termin;
		List<clDaten.clTermin> TermineZurAuswahl;
		/// <summary>
		/// Stays false unless Uebernehmen is pressed, so leaving via the back arrow also counts as
		/// not accepted.
		/// </summary>
		bool TermineSollenUebernommenWerden;
		bool EigenenTerminAnzeigen = true;
		public enum enMode { Info=0, MehrfachAuswahl = 1, Unterschrift = 2 }
		private enMode Mode;
		public enum enStatus { OffeneOderPausierte = 0, Gestartete = 1, Beendete = 2, Alle = 3 }
		private enStatus Status = enStatus.Alle;
		public PageTerminauswahlZumKndObj(clDaten.clTermin Termin, enMode Mode, enStatus Status, bool EigenenTerminAnzeigen = true)
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			this.Termin = Termin;
			this.lblArt.Text = Termin.BezeichnungKundeOderObjekt;
			this.lblKundeObjekt.Text = Termin.BezeichnungUndAdresse;
			this.Mode = Mode;
			this.Status = Status;
			this.EigenenTerminAnzeigen = EigenenTerminAnzeigen;

			if(Mode == enMode.MehrfachAuswahl)
			{
				btnUebernehmen.IsVisible = true;
				btnAn.IsVisible = true;
				btnAus.IsVisible = true;
				btnAbbruch.IsVisible = true;
			}
			else
            {
				btnUebernehmen.IsVisible = false;
				btnAn.IsVisible = false;
				btnAus.IsVisible = false;
				btnAbbruch.IsVisible = false;
			}

			// Touches every appointment in the global list, not only the filtered ones, so
			// checkbox state set here stays on the shared objects after this page closes.
			foreach (clDaten.clTermin klist in clDaten.ListeTermine)
			{
				if(Mode == enMode.MehrfachAuswahl)
				{
					klist.CheckboxAnzeigen = true;
					// Multi-select starts with everything checked, so accepting at once takes all
					// listed appointments.
					klist.Checked = true;
				}
				else
                {
					klist.CheckboxAnzeigen = false;
					klist.Checked = false;
				}
			}

			// Filtering must run before filling, because TerminlisteFuellen sorts and reads
			// TermineZurAuswahl.
			TerminlisteErstellen();
			TerminlisteFuellen();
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

		private async void LvTermine_ItemTapped(object sender, ItemTappedEventArgs e)
		{
            if (e.Item is clDaten.clTermin klItem)
            {
				if(Mode == enMode.MehrfachAuswahl)
				{
					if(klItem.Checked == true)
					{
						klItem.Checked = false;

					}
					else
					{
						klItem.Checked = true;
					}

					// Rebinding the list makes the changed Checked value show in the row.
					TerminlisteFuellen();
				}
				else
				{
					var page = new PageTermin(klItem);
					page.Disappearing += Termine_Disappearing;
					await Navigation.PushAsync(page);
				}

            }
		}

		void Termine_Disappearing(object sender, EventArgs e)
		{
			// Reloads only when the top of the navigation stack is a PageTermin at that moment.
			if (Navigation.NavigationStack.Last() is PageTermin)
				TerminlisteFuellen();
		}

		private void TerminlisteErstellen()
		{
			TermineZurAuswahl = new List<clDaten.clTermin>();

			foreach (clDaten.clTermin klist in clDaten.ListeTermine)
			{
				bool StatusIstOK = false;
				switch (Status)
				{
					case enStatus.OffeneOderPausierte:
						// Accepts status values 0 and 2.
						if (klist.Status == 0 || klist.Status == 2) StatusIstOK = true;
						break;
					case enStatus.Beendete:
						if (klist.Status == 3) StatusIstOK = true;
						break;
					case enStatus.Gestartete:
						// Accepts status values above 0 and below 3.
						if (klist.Status > 0 && klist.Status < 3) StatusIstOK = true;
						break;
					case enStatus.Alle:
						StatusIstOK = true;
						break;
				}
				if(StatusIstOK)
                {
					if(EigenenTerminAnzeigen)
					{
						// The date test has no lower bound: if today is the 10th, every matching
						// appointment up to the 16th is kept, including past ones.
						if (((klist.Kunde_id == Termin.Kunde_id) && (klist.Objekt_id == Termin.Objekt_id)) && (klist.Datum.Date <= (DateTime.Now.Date.AddDays(6))) && (klist.Ausfuehrung == Termin.Ausfuehrung))
						{
							TermineZurAuswahl.Add(klist);
						}
					}
					else
					{
						// Same filter as above, except that the reference appointment itself is
						// excluded by Id.
						if (! (klist.Id == Termin.Id)) // eigenen Termin ausblenden
						{
							if (((klist.Kunde_id == Termin.Kunde_id) && (klist.Objekt_id == Termin.Objekt_id)) && (klist.Datum.Date <= (DateTime.Now.Date.AddDays(6))) && (klist.Ausfuehrung == Termin.Ausfuehrung))
							{
								TermineZurAuswahl.Add(klist);
							}
						}
                    }
                }
			}
		}

		private void TerminlisteFuellen()
		{
			// Clearing first and then assigning a new list makes the view rebuild its rows.
			lvTermine.ItemsSource = null;

			List<clDaten.clTermin> dat = new List<clDaten.clTermin>();

			// Sorts TermineZurAuswahl in place.
			TermineZurAuswahl.Sort(clDaten.TerminSort);

			foreach (clDaten.clTermin dk in TermineZurAuswahl)
			{
				dat.Add(dk);
			}

			lvTermine.ItemsSource = dat;
		}


		private async void Uebernehmen_Clicked(object sender, EventArgs e)
		{
			TermineSollenUebernommenWerden = true;
			await Navigation.PopAsync();
		}

		private void AlleAn_Clicked(object sender, EventArgs e)
		{
			foreach (clDaten.clTermin klist in TermineZurAuswahl)
			{
				klist.Checked = true;
			}
			TerminlisteFuellen();
		}

		private void AlleAus_Clicked(object sender, EventArgs e)
		{
			foreach (clDaten.clTermin klist in TermineZurAuswahl)
			{
				klist.Checked = false;
			}
			TerminlisteFuellen();
		}

		private async void Abbruch_Clicked(object sender, EventArgs e)
		{
			TermineSollenUebernommenWerden = false;
			await Navigation.PopAsync();
		}


		public bool SollenTermineUebernommenWerden()
		{
			return TermineSollenUebernommenWerden;
		}

		/// <summary>
		/// Reads from the bound list rather than TermineZurAuswahl and returns an empty list if
		/// nothing is bound, so it is never null.
		/// </summary>
		public List<clDaten.clTermin> GetTermineDerAuswahl()
        {
			List<clDaten.clTermin> NeueListe = new List<clDaten.clTermin>();
			List<clDaten.clTermin> tempListe = lvTermine.ItemsSource as List<clDaten.clTermin>;
			if(tempListe!=null)
            {
				foreach (clDaten.clTermin klist in tempListe)
				{
					if (klist.Checked) NeueListe.Add(klist);
				}
			}
			return NeueListe;
        }
	}
}
