// Replacement for System.Data.OleDb under Mono, which does not implement it, and for the OLE DB
// providers that the programs' connection strings name (Jet 4.0, ACE 12.0, VFPOLEDB), which do
// not exist here. Compiled into each program on systems other than Windows; the compiler takes
// these types over System.Data's. What a connection string reaches:
// - "Extended Properties=DBASE IV" or provider VFPOLEDB: Data Source is a folder of .dbf tables,
//   read by DbaseTable ("select * from NAME[.dbf] [order by COL]");
// - "Extended Properties='Excel ...'": a workbook, read with ExcelDataReader
//   ("select * from [Sheet$]"; HDR=NO names the columns F1, F2...);
// - otherwise the Items database in Data Source, a SQLite file opened with Mono.Data.Sqlite.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExcelDataReader;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Connection-string settings choose the store, a dBASE folder, a workbook or a SQLite file,
    /// and each query is read whole into a DataTable that readers and adapters hand on.
    /// </summary>
    internal class OleDbConnection : IDisposable
    {
        internal readonly string Provider, DataSource, ExtendedProperties;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Provider = Setting(builder, "Provider");
            DataSource = Setting(builder, "Data Source");
            ExtendedProperties = Setting(builder, "Extended Properties");
        }

        private static string Setting(DbConnectionStringBuilder builder, string name)
        {
            object value;
            return builder.TryGetValue(name, out value) ? Convert.ToString(value).Trim() : "";
        }

        internal bool IsFolder
        {
            get { return ExtendedProperties.StartsWith("DBASE", StringComparison.OrdinalIgnoreCase) || Provider.StartsWith("VFPOLEDB", StringComparison.OrdinalIgnoreCase); }
        }

        internal bool IsWorkbook
        {
            get { return ExtendedProperties.StartsWith("Excel", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Open only checks that Data Source exists and opens nothing, unlike System.Data.OleDb,
        /// where Open connects through the named provider.
        /// </summary>
        public void Open()
        {
            if (IsFolder ? !Directory.Exists(DataSource) : !File.Exists(DataSource))
                throw new OleDbException("Could not find '" + DataSource + "'.");
        }

        /// <summary>
        /// Close and Dispose do nothing in this stub, unlike System.Data.OleDb, where they close
        /// the provider connection.
        /// </summary>
        public void Close() { }

        public void Dispose() { }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand("", this);
        }
    }

    internal class OleDbException : Exception
    {
        public OleDbException(string message) : base(message) { }
    }

    internal class OleDbParameterCollection : List<KeyValuePair<string, object>>
    {
        public void AddWithValue(string parameterName, object value)
        {
            Add(new KeyValuePair<string, object>(parameterName, value));
        }
    }

    internal class OleDbCommand
    {
        public string CommandText;
        public OleDbConnection Connection;
        public readonly OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteConnection connection = OpenDatabase())
            using (SqliteCommand command = DatabaseCommand(connection))
                return command.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader()
        {
            return Query().CreateDataReader();
        }

        internal DataTable Query()
        {
            Connection.Open();
            if (Connection.IsFolder || Connection.IsWorkbook)
            {
                Match select = Regex.Match(CommandText, @"^\s*select\s+\*\s+from\s+(\[(?<name>[^\]]+)\$\]|(?<name>[^\s;]+))\s*(order\s+by\s+(?<order>\w+))?\s*;?\s*$", RegexOptions.IgnoreCase);
                if (!select.Success)
                    throw new OleDbException("Syntax error in query: " + CommandText);
                DataTable table = Connection.IsFolder ? DbaseTable.Read(Connection.DataSource, select.Groups["name"].Value) : ReadSheet(select.Groups["name"].Value);
                if (select.Groups["order"].Success)
                {
                    table.DefaultView.Sort = select.Groups["order"].Value;
                    table = table.DefaultView.ToTable();
                }
                return table;
            }
            using (SqliteConnection connection = OpenDatabase())
            using (SqliteCommand command = DatabaseCommand(connection))
            using (IDataReader reader = command.ExecuteReader())
            {
                DataTable read = new DataTable();
                read.Load(reader);
                // Access's numbers are Long Integers: SQLite's 64-bit integers read back as Int32.
                DataTable table = read.Clone();
                foreach (DataColumn column in table.Columns)
                    if (column.DataType == typeof(long))
                        column.DataType = typeof(int);
                foreach (DataRow row in read.Rows)
                    table.ImportRow(row);
                return table;
            }
        }

        private SqliteConnection OpenDatabase()
        {
            Connection.Open();
            SqliteConnection connection = new SqliteConnection("Data Source=" + Connection.DataSource);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The command in SQLite's words: Access's "select top N ..." becomes "select ... limit N".
        /// </summary>
        private SqliteCommand DatabaseCommand(SqliteConnection connection)
        {
            string text = Regex.Replace(CommandText, @"^\s*select\s+top\s+(\d+)\s+(.*)$", "select $2 limit $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            SqliteCommand command = new SqliteCommand(text, connection);
            foreach (KeyValuePair<string, object> parameter in Parameters)
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// One sheet of the workbook. With HDR=NO every row is data and the columns are F1, F2...;
        /// otherwise the first row names the columns. Empty rows at the end are left out.
        /// </summary>
        private DataTable ReadSheet(string sheet)
        {
            bool header = !Regex.IsMatch(Connection.ExtendedProperties, @"HDR\s*=\s*NO", RegexOptions.IgnoreCase);
            List<object[]> rows = new List<object[]>();
            using (FileStream stream = File.Open(Connection.DataSource, FileMode.Open, FileAccess.Read))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                while (!string.Equals(reader.Name, sheet, StringComparison.OrdinalIgnoreCase))
                    if (!reader.NextResult())
                        throw new OleDbException("'" + sheet + "$' is not a valid name.");
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = reader.GetValue(i);
                    rows.Add(values);
                }
            }
            while (rows.Count > 0 && rows[rows.Count - 1].All(value => value == null || Convert.ToString(value).Trim() == ""))
                rows.RemoveAt(rows.Count - 1);
            DataTable table = new DataTable(sheet);
            int columns = rows.Count == 0 ? 0 : rows.Max(row => row.Length);
            for (int i = 0; i < columns; i++)
            {
                string name = header && i < rows[0].Length ? Convert.ToString(rows[0][i]) : "";
                table.Columns.Add(name == "" || table.Columns.Contains(name) ? "F" + (i + 1) : name, typeof(object));
            }
            foreach (object[] row in rows.Skip(header ? 1 : 0))
                table.Rows.Add(row.Select(value => value ?? DBNull.Value).ToArray());
            return table;
        }
    }

    internal class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;
        public OleDbCommand UpdateCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection) : this(new OleDbCommand(selectCommandText, connection)) { }

        public int Fill(DataSet dataSet)
        {
            return Fill(dataSet, "Table");
        }

        /// <summary>
        /// Unlike the library's adapter, which fills an existing table of that name, this one
        /// always adds a new table, so a second Fill into the same DataSet with the same name
        /// throws.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            DataTable table = SelectCommand.Query();
            table.TableName = srcTable;
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }

        public int Fill(DataTable dataTable)
        {
            dataTable.Load(SelectCommand.ExecuteReader());
            return dataTable.Rows.Count;
        }
    }
}
