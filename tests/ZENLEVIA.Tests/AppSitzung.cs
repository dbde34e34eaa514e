using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FormsHost;
using SQLite;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms keeps its state in statics (Application.Current, DependencyService, MessagingCenter),
// so only one app may run at a time: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENLEVIA.Tests
{
	/// <summary>
	/// The app started headless through the FormsHost on a fresh phone (an empty data folder in the
	/// temp folder, removed again at the end). Test classes make one per test:
	/// <c>readonly AppSitzung app = new AppSitzung();</c> and dispose it in Dispose (ErpTest does so with the server).
	/// </summary>
	public sealed class AppSitzung : IDisposable
	{
		readonly List<Exception> fruehereFehler = new List<Exception>();

		public AppSitzung()
		{
			// A fresh phone: what the app keeps in statics (its appointments, its staff, the position)
			// starts empty, as after a start (the tests share one process).
			clDaten.ListeTermine.Clear();
			clDaten.ListePersonal.Clear();
			App.GpsButtonAn = false;
			App.Standort_latitude = App.Standort_longitude = 0;
			DatenOrdner = Path.Combine(Path.GetTempPath(), "zenlevia-test-" + Guid.NewGuid().ToString("N"));
			Host = new Host(DatenOrdner);
			Host.Start();
		}

		/// <summary>The phone's storage: properties, device id, the app's database.</summary>
		public string DatenOrdner { get; }

		public Host Host { get; private set; }

		/// <summary>The app's own database on the phone.</summary>
		public SQLiteConnection Db => DependencyService.Get<ISQLiteDb>().GetSyncConnection();

		/// <summary>The app is closed (it goes to sleep and saves its properties) and started again on the same phone.</summary>
		public void Neustart()
		{
			fruehereFehler.AddRange(Host.Fehler);
			Host.Dispose();
			Host = new Host(DatenOrdner);
			Host.Start();
		}

		/// <summary>Ends the app; fails the test if an exception reached the app's main loop (a crash on the phone).</summary>
		public void Dispose()
		{
			var fehler = fruehereFehler.Concat(Host.Fehler).ToList();
			Host.Dispose();
			try
			{
				Directory.Delete(DatenOrdner, true);
			}
			catch (IOException)
			{
			}
			if (fehler.Count > 0)
				throw new AggregateException("The app threw unhandled exceptions", fehler);
		}
	}
}
