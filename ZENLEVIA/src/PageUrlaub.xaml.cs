/*
 * Shows balance figures from clDaten as labels with a plain caption and a bold value, and lets the
 * user submit a request for a date range. Senden_Clicked checks the dates and network access, then
 * stores the request in the local AppInfo table with gesendet_kz 0. It then builds one XML message
 * holding a login and a SetAppInfo entry, sends it through clSenden, and reads the Login and
 * SetAppInfo result tables from the reply. Only when both results are "true" is the local row
 * marked as sent and the page closed. ShowLoading and HideLoading show and hide an overlay while
 * the send runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageUrlaub : ContentPage
    {
        private App app;

        public PageUrlaub()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            app = Xamarin.Forms.Application.Current as App;

            FormattedString fs = null;

            // The previous-year label is set and made visible only when the value is not empty and
            // is not exactly the string "0,00". Otherwise it keeps the visibility set in the XAML.
            // Because this is a text comparison, a value such as "0" or "0.00" would still be
            // shown.
            if (clDaten.UrlaubRestVorjahr != string.Empty && clDaten.UrlaubRestVorjahr != "0,00")
            {
                fs = new FormattedString();
                fs.Spans.Add(new Span { Text = "Resturlaub Vorjahr: ", FontAttributes = FontAttributes.None });
                fs.Spans.Add(new Span { Text = clDaten.UrlaubRestVorjahr, FontAttributes = FontAttributes.Bold });

                lblUrlaubRestVorjahr.FormattedText = fs;
                lblUrlaubRestVorjahr.IsVisible = true;
            }

            // The remaining three labels are always filled and made visible, even when their
            // clDaten value is empty.
            fs = new FormattedString();
            fs.Spans.Add(new Span { Text = "Urlaubsanspruch: ", FontAttributes = FontAttributes.None });
            fs.Spans.Add(new Span { Text = clDaten.UrlaubAnspruch, FontAttributes = FontAttributes.Bold });

            lblUrlaubAnspruch.FormattedText = fs;
            lblUrlaubAnspruch.IsVisible = true;

            fs = new FormattedString();
            fs.Spans.Add(new Span { Text = "Genommener Urlaub: ", FontAttributes = FontAttributes.None });
            fs.Spans.Add(new Span { Text = clDaten.UrlaubGenommen, FontAttributes = FontAttributes.Bold });

            lblUrlaubGenommen.FormattedText = fs;
            lblUrlaubGenommen.IsVisible = true;

            fs = new FormattedString();
            fs.Spans.Add(new Span { Text = "Urlaubsrest: ", FontAttributes = FontAttributes.None });
            fs.Spans.Add(new Span { Text = clDaten.UrlaubRest, FontAttributes = FontAttributes.Bold });

            lblUrlaubRest.FormattedText = fs;
            lblUrlaubRest.IsVisible = true;
        }

        /// <summary>
        /// Sets the overlay caption and starts the activity indicator. Every return that happens
        /// after this call must call HideLoading, or the overlay stays on screen.
        /// </summary>
        private void ShowLoading(string Text)
        {
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }

        private async void Senden_Clicked(object sender, EventArgs e)
        {
            // A DateTime.MinValue date is treated as "no date entered".
            if (dpVon.Date == DateTime.MinValue)
            {
                await DisplayAlert("von Datum", "Bitte geben Sie ein von Datum ein.", "OK");
                return;
            }

            if (dpBis.Date == DateTime.MinValue)
            {
                await DisplayAlert("bis Datum", "Bitte geben Sie ein bis Datum ein.", "OK");
                return;
            }

            if (dpBis.Date < dpVon.Date)
            {
                await DisplayAlert("von/bis Datum", "Prüfen Sie das von und bis Datum.", "OK");
                return;
            }

            // The earliest allowed start date is clFunktionen.GetErstenTagDesMonats applied to the
            // date one month before now. Earlier start dates are rejected, and the user is told to
            // contact head office instead.
            if (dpVon.Date < clFunktionen.GetErstenTagDesMonats(DateTime.Now.AddMonths(-1)))
            {
                await DisplayAlert("von Datum", "Das Datum liegt vor dem Vormonat und kann nicht mehr erfasst werden. Senden Sie der Zentrale eine Bemerkung mit Ihrem Anliegen.", "OK");
                return;
            }

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung. ", "OK");
                return;
            }

            // All checks above run before the overlay is shown, so their early returns need no
            // HideLoading.
            ShowLoading("Die Daten werden gesendet.");

            AppInfo appinfo = new AppInfo();
            appinfo.kz = 1;
            appinfo.kz_bez = "Urlaubsanfrage";
            appinfo.von = dpVon.Date;
            appinfo.bis = dpBis.Date;
            appinfo.text = edText.Text;
            appinfo.rm = true;
            appinfo.erfasst_zeit = DateTime.Now;
            appinfo.gesendet_kz = 0;

            // The request is saved locally before any network call with gesendet_kz 0. If the send
            // later fails, the row stays on the device marked as unsent.
            var _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

            int appinfo_id = _connection.Insert(appinfo);
            if (appinfo_id <= 0)
            {
                HideLoading();
                await DisplayAlert("Fehler beim Speichern", "Die Daten konnten nicht gespeichert werden.", "OK");
                return;
            }

            // The Insert result is used only as a success check. The row id comes from
            // last_insert_rowid on the same connection and is used later to mark this row as sent.
            appinfo_id = _connection.ExecuteScalar<Int32>("SELECT last_insert_rowid()");

            XmlTextWriter textwriter = clXML.GetXmlStringOpen();

            var tmpliste = new Dictionary<string, string>();

            //einloggen
            clXML.AddPersonalLogin(textwriter, tmpliste, false);

            //SetAppInfo senden            
            tmpliste.Clear();
            // kz "1" matches the locally stored kz. The dates are written with ToShortDateString,
            // so their format follows the device's current culture.
            tmpliste.Add("kz", "1");
            tmpliste.Add("text", edText.Text);
            tmpliste.Add("antwort", "true");
            tmpliste.Add("von", dpVon.Date.ToShortDateString());
            tmpliste.Add("bis", dpBis.Date.ToShortDateString());
            clXML.GetXmlStringAddToDo(textwriter, "SetAppInfo", tmpliste);

            // A reply that starts with "ERROR:" is shown to the user unchanged, and nothing is
            // parsed.
            string response = await clSenden.Senden(clXML.GetXmlStringClose(textwriter), false);
            if (response.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", response, "OK");
                return;
            }

            XmlDocument xml = clXML.GetXmlDokument(response);
            if (xml != null)
            {
                XmlNode xn = clXML.TabelleOpen(xml, null, "Login");
                if (xn != null)
                {
                    // The Result text is lowercased, so "True" and "TRUE" also count as success.
                    if (clXML.GetElementAlsString(xml, xn, "Result").ToLower() == "true")
                    {
                        // The loading overlay is hidden once the login succeeds. If SetAppInfo is
                        // missing or not "true", the page stays open and a message is shown.
                        HideLoading();

                        //Login ist ok
                        xn = clXML.TabelleOpen(xml, null, "SetAppInfo");
                        if (xn != null)
                        {
                            if (clXML.GetElementAlsString(xml, xn, "Result").ToLower() == "true")
                            {
                                // The local row is flagged as sent only after the server has
                                // accepted both the login and SetAppInfo.
                                _connection.Execute("update AppInfo set gesendet_kz=1 where id=?", appinfo_id);

                                await DisplayAlert("Die Daten wurden gesendet", "Die Daten wurden zum Server gesendet.", "OK");

                                await Navigation.PopAsync();
                                return;
                            }
                        }

                        // When this point is reached, the row keeps gesendet_kz 0 and the user can
                        // press send again. A second press inserts a second local row.
                        await DisplayAlert("Fehler beim Senden", "Die Daten wurden vom Server nicht angenommen. Bitte versuchen Sie es erneut.", "OK");
                    }
                    else
                    {
                        HideLoading();

                        // The message comes from the server's ERROR element in the Login table. If
                        // that element is empty, a generic login hint is shown instead.
                        string sFehlerText = clXML.GetElementAlsString(xml, xn, "ERROR");
                        if (sFehlerText == string.Empty)
                        {
                            sFehlerText = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        }

                        await DisplayAlert("Kein Login möglich!", sFehlerText, "OK");
                    }
                }
                else
                {
                    // The reply parsed as XML but had no Login table.
                    HideLoading();

                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
            else
            {
                // The reply could not be turned into an XmlDocument. The user sees the same
                // message as when the Login table is missing.
                HideLoading();

                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }
    }
}
