// Stand-in for the Android main looper (part of the Android head): one thread runs posted actions
// and due timers; its SynchronizationContext brings awaits back onto it and counts running async
// void handlers, and outgoing HTTP requests are counted, so the host can tell when the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace FormsHost
{
	public sealed class Schleife : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		class Zeitgeber
		{
			public TimeSpan Intervall;
			public DateTime Faellig;
			public Func<bool> Rueckruf;
		}

		readonly object sperre = new object();
		readonly Queue<Action> aktionen = new Queue<Action>();
		readonly List<Zeitgeber> zeitgeber = new List<Zeitgeber>();
		int offeneVorgaenge;
		int offeneAnfragen;
		IDisposable abo;
		readonly List<IDisposable> abos = new List<IDisposable>();

		/// <summary>The thread that runs the loop (the "main thread").</summary>
		public Thread Thread { get; internal set; }

		/// <summary>Exceptions thrown by posted actions, timers and async void handlers.</summary>
		public List<Exception> Fehler { get; } = new List<Exception>();

		/// <summary>Called with each exception the loop catches.</summary>
		public Action<Exception> FehlerGemeldet { get; set; }

		/// <summary>Running async void methods started on this context.</summary>
		public int OffeneVorgaenge => Volatile.Read(ref offeneVorgaenge);

		/// <summary>HTTP requests sent and not yet answered.</summary>
		public int OffeneAnfragen => Volatile.Read(ref offeneAnfragen);

		public Schleife()
		{
			Thread = Thread.CurrentThread;
			abo = DiagnosticListener.AllListeners.Subscribe(this);
		}

		public bool IstEigenerThread => Thread.CurrentThread == Thread;

		public void Post(Action aktion)
		{
			lock (sperre)
			{
				aktionen.Enqueue(aktion);
				Monitor.PulseAll(sperre);
			}
		}

		public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IstEigenerThread)
			{
				d(state);
				return;
			}
			using (var fertig = new ManualResetEventSlim())
			{
				Post(() => { try { d(state); } finally { fertig.Set(); } });
				fertig.Wait();
			}
		}

		public override SynchronizationContext CreateCopy() => this;

		public override void OperationStarted() => Interlocked.Increment(ref offeneVorgaenge);

		public override void OperationCompleted() => Interlocked.Decrement(ref offeneVorgaenge);

		/// <summary>Device.StartTimer: the callback runs on the loop every interval while it returns true.</summary>
		public void StartTimer(TimeSpan intervall, Func<bool> rueckruf)
		{
			if (intervall < TimeSpan.Zero)
				intervall = TimeSpan.Zero;
			lock (sperre)
			{
				zeitgeber.Add(new Zeitgeber { Intervall = intervall, Faellig = DateTime.UtcNow + intervall, Rueckruf = rueckruf });
				Monitor.PulseAll(sperre);
			}
		}

		/// <summary>
		/// Runs one posted action or one due timer; waits up to wartezeit for one. Returns whether
		/// something ran.
		/// </summary>
		public bool RunOne(TimeSpan wartezeit)
		{
			Action aktion = null;
			Zeitgeber faellig = null;
			DateTime ende = DateTime.UtcNow + wartezeit;
			lock (sperre)
			{
				while (true)
				{
					DateTime jetzt = DateTime.UtcNow;
					if (aktionen.Count > 0)
					{
						aktion = aktionen.Dequeue();
						break;
					}
					DateTime naechster = DateTime.MaxValue;
					foreach (var z in zeitgeber)
					{
						if (z.Faellig <= jetzt && (faellig == null || z.Faellig < faellig.Faellig))
							faellig = z;
						if (z.Faellig < naechster)
							naechster = z.Faellig;
					}
					if (faellig != null)
					{
						zeitgeber.Remove(faellig);
						break;
					}
					if (jetzt >= ende)
						return false;
					DateTime bis = naechster < ende ? naechster : ende;
					int ms = (int)Math.Ceiling((bis - jetzt).TotalMilliseconds);
					Monitor.Wait(sperre, Math.Max(1, ms));
				}
			}

			var vorher = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(this);
			try
			{
				if (aktion != null)
				{
					aktion();
				}
				else if (faellig.Rueckruf())
				{
					lock (sperre)
					{
						faellig.Faellig = DateTime.UtcNow + faellig.Intervall;
						zeitgeber.Add(faellig);
					}
				}
			}
			catch (Exception ex)
			{
				Fehler.Add(ex);
				FehlerGemeldet?.Invoke(ex);
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(vorher);
			}
			return true;
		}

		/// <summary>Whether an action is queued.</summary>
		public bool HatAktionen
		{
			get { lock (sperre) return aktionen.Count > 0; }
		}

		/// <summary>Drops all timers (a new app starts without the old one's).</summary>
		public void TimerLoeschen()
		{
			lock (sperre)
				zeitgeber.Clear();
		}

		public void Dispose()
		{
			abo?.Dispose();
			abo = null;
			lock (abos)
			{
				abos.ForEach(a => a.Dispose());
				abos.Clear();
			}
		}

		#region HTTP-Anfragen zählen (System.Net.Http diagnostics)
		void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				lock (abos)
					abos.Add(listener.Subscribe(this, name => name == "System.Net.Http.HttpRequestOut" || name == "System.Net.Http.HttpRequestOut.Start" || name == "System.Net.Http.HttpRequestOut.Stop"));
		}

		void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> ereignis)
		{
			if (ereignis.Key == "System.Net.Http.HttpRequestOut.Start")
				Interlocked.Increment(ref offeneAnfragen);
			else if (ereignis.Key == "System.Net.Http.HttpRequestOut.Stop")
			{
				Interlocked.Decrement(ref offeneAnfragen);
				Post(() => { });
			}
		}

		void IObserver<DiagnosticListener>.OnCompleted() { }
		void IObserver<DiagnosticListener>.OnError(Exception error) { }
		void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
		void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
		#endregion
	}
}
