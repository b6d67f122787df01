// Stand-in for Microsoft SQL Server for this project (not SQL Server code): a small TCP server on 127.0.0.1
// speaking the TDS protocol that Mono's System.Data.SqlClient uses, which translates each T-SQL batch and runs
// it on SQLite (one file per database name: <data>/<Database>.db). Written from the public TDS description and
// from the project's own callers.
//
//   dotnet SqlServer.dll --port 14330 --data <folder> [--load <Database>=<script.sql>]...
//
// --load makes that database afresh and runs a T-SQL script into it (batches separated by lines holding only GO)
// before serving; several --load of one database run in order.
// Prints "listening on 127.0.0.1:PORT" when ready. SQLSTUB_LOG=1 logs each batch, RPC and error to stderr.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SqlServerStub;

public static class Program
{
    static readonly object logLock = new();
    public static void Log(string s) { lock (logLock) Console.Error.WriteLine(s); }

    public static int Main(string[] args)
    {
        // The default port is 14330, not the 1433 that SQL Server listens on by default.
        int port = 14330; string data = "data"; var loads = new List<(string db, string file)>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--data": data = args[++i]; break;
                case "--load":
                    {
                        var a = args[++i]; int eq = a.IndexOf('=');
                        if (eq <= 0) { Console.Error.WriteLine("--load expects <Database>=<script.sql>"); return 2; }
                        loads.Add((a.Substring(0, eq), a.Substring(eq + 1)));
                        break;
                    }
                default:
                    Console.Error.WriteLine("usage: SqlServer --port 14330 --data <folder> [--load <Database>=<script.sql>]...");
                    return 2;
            }
        }
        Session.Log = Environment.GetEnvironmentVariable("SQLSTUB_LOG") == "1";
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        SQLitePCL.Batteries_V2.Init();
        Directory.CreateDirectory(data);
        var dbs = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        // a database exists when its file does (made by --load, or kept from an earlier run); master always does
        Database Open(string name, bool create)
        {
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains("..")) throw new ArgumentException("bad database name");
            lock (dbs)
            {
                if (!dbs.TryGetValue(name, out var d))
                {
                    string path = Path.GetFullPath(Path.Combine(data, name + ".db"));
                    if (!create && !File.Exists(path) && !name.Equals("master", StringComparison.OrdinalIgnoreCase))
                        throw new ArgumentException($"there is no database {name} in {data}");
                    dbs[name] = d = new Database { Name = name, Path = path };
                }
                return d;
            }
        }

        var fresh = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (db, file) in loads)
        {
            if (!File.Exists(file)) { Console.Error.WriteLine($"--load: no file {file}"); return 1; }
            if (fresh.Add(db))      // --load starts the database afresh; later --load of the same name add to it
                foreach (var ext in new[] { ".db", ".db-wal", ".db-shm" }) File.Delete(Path.Combine(data, db + ext));
            var session = new Session(Open(db, true));
            var sink = new ScriptSink();
            int n = 0;
            foreach (var batch in Lexer.SplitGo(File.ReadAllText(file)))
            {
                n++;
                try { session.ExecuteBatch(batch, null, sink); }
                catch (SqlError e)
                {
                    Console.Error.WriteLine($"{file}: batch {n} failed: error {e.Number}: {e.Message}\n{batch.Trim()}");
                    return 1;
                }
            }
            session.Dispose();
            Console.Error.WriteLine($"loaded {file} into {db} ({n} batches)");
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        var stop = new ManualResetEventSlim();
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        var acceptor = new Thread(() =>
        {
            while (!stop.IsSet)
            {
                Socket s;
                try { s = listener.AcceptSocket(); } catch { break; }
                s.NoDelay = true;
                var conn = new TdsConnection(s, n => Open(n, false));
                new Thread(conn.Run) { IsBackground = true }.Start();
            }
        }) { IsBackground = true };
        acceptor.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();
        stop.Wait();
        listener.Stop();
        return 0;
    }

    /// <summary>Results of a --load script are not needed; errors stop the start.</summary>
    sealed class ScriptSink : IResultSink
    {
        public void Result(List<Column> columns, List<object[]> rows) { }
        public void Done(long count, ushort curCmd, bool hasCount) { }
        public void TranBegin(long id) { }
        public void TranEnd(long id, bool commit) { }
    }
}
