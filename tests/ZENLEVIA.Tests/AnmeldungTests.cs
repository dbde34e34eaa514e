using System;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>J2: logging in on PageLoginNeu against the ERP stand-in.</summary>
	public class AnmeldungTests : IDisposable
	{
		readonly ErpSitzung erp = new ErpSitzung();
		readonly AppSitzung app = new AppSitzung();

		public void Dispose()
		{
			app.Dispose();
			erp.Dispose();
		}

		[Fact]
		public void J2_AnmeldenOeffnetDieTerminuebersicht()
		{
			erp.Anmelden(app);

			Assert.IsType<PageTerminuebersicht>(app.Host.TopPage);
			SQLiteConnection db = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
			Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Firma where Firma_id>0"));
			Assert.Equal(1, clDaten.Personal_id);
		}
	}
}
