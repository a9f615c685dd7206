// Stand-in for the OLE DB Jet/ACE Excel provider, which Mono does not have (its OleDbConnection throws
// NotImplementedException). Compiled into the site, where these types take the place of System.Data's:
// the workbook named by the connection string's Data Source is read with NPOI; each sheet is a table "<sheet>$".
using System.IO;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public sealed class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection
    {
        private readonly string file;
        internal IWorkbook Book;

        public OleDbConnection(string connectionString)
        {
            file = Regex.Match(connectionString, @"Data Source\s*=\s*'?([^';]+)'?", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public void Open()
        {
            using (FileStream fs = File.OpenRead(file))
            {
                Book = WorkbookFactory.Create(fs);
            }
        }

        public void Close()
        {
            Book = null;
        }

        /// <summary>The sheets: TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME ("name$"), TABLE_TYPE.</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable t = new DataTable("Tables");
            foreach (string c in new string[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" })
                t.Columns.Add(c);
            for (int i = 0; i < Book.NumberOfSheets; i++)
                t.Rows.Add(null, null, Book.GetSheetName(i) + "$", "TABLE");
            return t;
        }
    }

    public class OleDbDataAdapter
    {
        private readonly string select;
        private readonly string connectionString;

        public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
        {
            select = selectCommandText;
            connectionString = selectConnectionString;
        }

        /// <summary>select * from [sheet$]: the sheet's rows, the first row giving the column names.</summary>
        public int Fill(DataTable dataTable)
        {
            string sheet = Regex.Match(select, @"from\s+\[([^\]]+)\$\]", RegexOptions.IgnoreCase).Groups[1].Value;
            OleDbConnection conn = new OleDbConnection(connectionString);
            conn.Open();
            ISheet s = conn.Book.GetSheet(sheet);
            if (s == null)
                throw new InvalidOperationException("'" + sheet + "$' is not a valid name.");
            DataTable rows = ExcelHelper.SheetToTable(s);
            conn.Close();
            dataTable.Merge(rows, false, MissingSchemaAction.Add);
            return rows.Rows.Count;
        }
    }
}
