// Stand-in for the ERP server: dotnet run --project stubs/ErpServer -- --port 8090 [--db FILE]
using ErpServer;

int port = 8090;
string datei = null;
for (int i = 0; i + 1 < args.Length; i++)
{
	if (args[i] == "--port")
		port = int.Parse(args[++i]);
	else if (args[i] == "--db")
		datei = Path.GetFullPath(args[++i]);
}

ErpServerHost.Protokollieren = true;
using var host = ErpServerHost.Start(port, datei);
Console.WriteLine($"ErpServer: http://127.0.0.1:{host.Port}/ (Datenbank {datei ?? Path.Combine(AppContext.BaseDirectory, "erpserver.db")}). Ende mit Strg+C.");
var ende = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; ende.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => ende.Set();
ende.Wait();
