// Starts a stand-in:
//   sql <port> <dataDir>                 SQL Server (TDS) on 127.0.0.1:<port>, one SQLite file per database in dataDir
//   sqlcmd <dataDir> <database> <file>   runs a script's batches (split by GO lines) on a database, as sqlcmd -i does
//   ews <port> <dir>                     Exchange Web Services on 127.0.0.1:<port>, the messages it takes stored in dir
using Stubs.Ews;
using Stubs.SqlServer;

switch (args.FirstOrDefault())
{
    case "sql":
        TdsServer.Serve(int.Parse(args[1]), args[2]);
        break;
    case "sqlcmd":
        using (var engine = new Engine(args[1], args[2]))
        {
            var batch = new System.Text.StringBuilder();
            foreach (var line in File.ReadLines(args[3]).Append("GO"))
            {
                if (!line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batch.AppendLine(line); continue; }
                if (batch.ToString().Trim() != "") engine.Run(batch.ToString());
                batch.Clear();
            }
        }
        break;
    case "ews":
        EwsServer.Serve(int.Parse(args[1]), args[2]);
        break;
    default:
        Console.Error.WriteLine("usage: Stubs sql <port> <dataDir> | sqlcmd <dataDir> <database> <file.sql> | ews <port> <dir>");
        return 2;
}
return 0;
