using System;
using System.Linq;
using FormsHost;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace ZENLEVIA.Tests
{
	public class TerminkalenderTests : IDisposable
	{
		readonly ErpSitzung erp = new ErpSitzung();
		readonly AppSitzung app = new AppSitzung();
		readonly ITestOutputHelper aus;
		Host Host => app.Host;
		public TerminkalenderTests(ITestOutputHelper aus) { this.aus = aus; }

		public void Dispose()
		{
			app.Dispose();
			erp.Dispose();
		}

		[Fact]
		public void Debug()
		{
			erp.Anmelden(app);
			Host.Antworten("OK");
			Host.Tippen("imgKalender");
			aus.WriteLine(Host.Ausgabe);
			aus.WriteLine(Host.Tippen("Kalender_01_blau"));
			var p = (PageDatumZeit)Host.TopPage;
			p.Disappearing += (s, e) => aus.WriteLine("DISAPPEAR " + string.Join(",", Host.App.MainPage.Navigation.NavigationStack.Select(x => x.GetType().Name)));
			Host.Eingeben("dpDatum", DateTime.Today.AddDays(3).ToString("dd.MM.yyyy"));
			aus.WriteLine(Host.Tippen("btnUebernehmen"));
			aus.WriteLine(string.Join("\n", Host.Fehler));
		}
	}
}
