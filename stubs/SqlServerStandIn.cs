// STAND-IN: not the product. A small ADO.NET provider that stands in for the VMGold
// SQL Server database, which cannot run on these machines and is not part of this code.
// Its content is a DataSet: a table named after a procedure holds the rows that procedure
// returns (further result sets: "name.2", "name.3", ...), a table named after a product
// table answers a plain SELECT from it. The connection string names the database and,
// optionally, a DataSet XML file (with inline schema) that Open loads:
//     Database=VMGold;File=vmgold.xml
// It runs procedure calls, keeps #temp tables per connection (CREATE TABLE, INSERT ... VALUES
// of literals or @parameters, spDropTempTable), answers SELECT DB_ID(@name) for its own
// database, records every command, and lets any other statement change nothing. It is no SQL engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>The databases of the stand-in server, by name.</summary>
    public static class StandInServer
    {
        private static readonly Dictionary<string, DataSet> databases = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> loadedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The content of a database; a test adds its tables here.</summary>
        public static DataSet Database(string name)
        {
            lock (databases)
            {
                DataSet content;
                if (!databases.TryGetValue(name, out content))
                {
                    content = new DataSet(name) { CaseSensitive = false };
                    databases[name] = content;
                }
                return content;
            }
        }

        /// <summary>Forgets every database and loaded file.</summary>
        public static void Reset()
        {
            lock (databases)
            {
                databases.Clear();
                loadedFiles.Clear();
            }
        }

        internal static DataSet Open(string name, string file)
        {
            DataSet content = Database(name);
            if (!string.IsNullOrEmpty(file))
            {
                string path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
                lock (databases)
                {
                    if (loadedFiles.Add(name + "|" + path))
                    {
                        content.ReadXml(path, XmlReadMode.ReadSchema);
                    }
                }
            }
            return content;
        }
    }

    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    /// <summary>A command as the stand-in received it.</summary>
    public class RecordedCommand
    {
        public CommandType CommandType { get; internal set; }
        public string CommandText { get; internal set; }
        public Dictionary<string, object> Parameters { get; internal set; }

        public override string ToString() { return CommandType + ": " + CommandText; }
    }

    public class StandInException : DbException
    {
        public StandInException(string message) : base(message) { }
    }

    public class StandInConnection : DbConnection
    {
        private string connectionString = "";
        private ConnectionState state = ConnectionState.Closed;
        private DataSet content;

        /// <summary>Every command run on this connection, in order.</summary>
        public List<RecordedCommand> Commands { get; } = new List<RecordedCommand>();

        /// <summary>The #temp tables that live on this connection, named without '#'.</summary>
        public DataSet TempTables { get; } = new DataSet("tempdb") { CaseSensitive = false };

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }

        public override string Database { get { return Setting("Database"); } }
        /// <summary>
        /// DataSource and ServerVersion are fixed strings here; SqlConnection reports the data
        /// source named in the connection string and the version of the server it reached.
        /// </summary>
        public override string DataSource { get { return "stand-in"; } }
        public override string ServerVersion { get { return "stand-in"; } }
        public override ConnectionState State { get { return state; } }

        internal DataSet Content
        {
            get
            {
                if (state != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
                return content;
            }
        }

        private string Setting(string key)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object value;
            return builder.TryGetValue(key, out value) ? Convert.ToString(value) : "";
        }

        /// <summary>
        /// This stub does not check whether the connection is already open, unlike SqlConnection,
        /// which throws InvalidOperationException on a second Open. It also reaches no server: Open
        /// only resolves the named in-memory database.
        /// </summary>
        public override void Open()
        {
            if (Database.Length == 0) throw new StandInException("The connection string names no Database.");
            content = StandInServer.Open(Database, Setting("File"));
            state = ConnectionState.Open;
        }

        /// <summary>Closing ends the session: its #temp tables go, as on SQL Server.</summary>
        public override void Close()
        {
            TempTables.Tables.Clear();
            state = ConnectionState.Closed;
        }

        /// <summary>
        /// ChangeDatabase and BeginDbTransaction throw NotSupportedException in this stub, whereas
        /// SqlConnection switches databases and starts transactions.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }
    }

    public class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel and Prepare have empty bodies here; on SqlCommand, Cancel attempts to stop a
        /// running command and Prepare prepares it on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }

        public override int ExecuteNonQuery()
        {
            int affected;
            Run(out affected);
            return affected;
        }

        public override object ExecuteScalar()
        {
            int affected;
            List<DataTable> results = Run(out affected);
            return results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            int affected;
            List<DataTable> results = Run(out affected);
            if (results.Count == 0) results.Add(new DataTable());
            return new DataTableReader(results.ToArray());
        }

        private StandInConnection OpenConnection
        {
            get
            {
                StandInConnection connection = Connection as StandInConnection;
                if (connection == null || connection.State != ConnectionState.Open)
                    throw new InvalidOperationException("The command needs an open stand-in connection.");
                return connection;
            }
        }

        private static readonly Regex Exec = new Regex(@"^\s*EXEC(?:UTE)?\s+([^\s']+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex CreateTemp = new Regex(@"^\s*CREATE\s+TABLE\s+#(\w+)\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex InsertTemp = new Regex(@"^\s*INSERT\s+INTO\s+#(\w+)\s*(?:\(([^)]*)\))?\s*VALUES\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex DbId = new Regex(@"^\s*SELECT\s+DB_ID\s*\(\s*(@\w+|'(?:[^']|'')*')\s*\)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+([\w\.\[\]#]+)(?:\s+WHERE\s+(.*))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private List<DataTable> Run(out int affected)
        {
            StandInConnection connection = OpenConnection;
            string text = CommandText ?? "";
            connection.Commands.Add(new RecordedCommand
            {
                CommandType = CommandType,
                CommandText = text,
                Parameters = parameters.Cast<IDataParameter>().ToDictionary(p => p.ParameterName, p => p.Value, StringComparer.OrdinalIgnoreCase)
            });
            affected = -1;
            if (CommandType == CommandType.StoredProcedure)
                return Procedure(connection, text, "");

            Match match = Exec.Match(text);
            if (match.Success) return Procedure(connection, match.Groups[1].Value, match.Groups[2].Value);

            match = CreateTemp.Match(text);
            if (match.Success)
            {
                connection.TempTables.Tables.Add(NewTempTable(connection, match.Groups[1].Value, match.Groups[2].Value));
                return new List<DataTable>();
            }

            match = InsertTemp.Match(text);
            if (match.Success)
            {
                InsertRow(TempTable(connection, match.Groups[1].Value), match.Groups[2].Value, match.Groups[3].Value, parameters);
                affected = 1;
                return new List<DataTable>();
            }

            match = DbId.Match(text);
            if (match.Success)
            {
                string name = Convert.ToString(Value(match.Groups[1].Value, parameters));
                DataTable result = new DataTable();
                result.Columns.Add("", typeof(short));
                // The stub returns a fixed ID of 5 for the connection's own database name and NULL
                // for any other name; SQL Server returns the database's real ID for any database
                // on the server.
                result.Rows.Add(string.Equals(name, connection.Database, StringComparison.OrdinalIgnoreCase) ? (object)(short)5 : DBNull.Value);
                return new List<DataTable> { result };
            }

            match = Select.Match(text);
            if (match.Success) return new List<DataTable> { SelectFrom(connection, match.Groups[2].Value, match.Groups[1].Value, match.Groups[3].Value) };

            // any other statement (CREATE INDEX, INSERT ... SELECT over product tables, ...) is recorded only
            return new List<DataTable>();
        }

        private static string LastSegment(string name)
        {
            string[] parts = name.Split('.');
            return parts[parts.Length - 1].Trim('[', ']', ' ');
        }

        /// <summary>
        /// Apart from spDropTempTable, the arguments are ignored: the stub returns copies of the
        /// tables stored under the procedure's name, whatever is passed, whereas on SQL Server the
        /// procedure's body runs on those arguments.
        /// </summary>
        private static List<DataTable> Procedure(StandInConnection connection, string name, string arguments)
        {
            string procedure = LastSegment(name);
            if (procedure.Equals("spDropTempTable", StringComparison.OrdinalIgnoreCase))
            {
                string table = (Convert.ToString(Literal(SplitTopLevel(arguments)[0])) ?? "").TrimStart('#');
                if (connection.TempTables.Tables.Contains(table)) connection.TempTables.Tables.Remove(table);
                return new List<DataTable>();
            }
            DataSet content = connection.Content;
            if (!content.Tables.Contains(procedure))
                throw new StandInException("Could not find stored procedure '" + procedure + "'.");
            List<DataTable> results = new List<DataTable> { content.Tables[procedure].Copy() };
            for (int i = 2; content.Tables.Contains(procedure + "." + i); i++)
                results.Add(content.Tables[procedure + "." + i].Copy());
            return results;
        }

        private static DataTable TempTable(StandInConnection connection, string name)
        {
            if (!connection.TempTables.Tables.Contains(name))
                throw new StandInException("Invalid object name '#" + name + "'.");
            return connection.TempTables.Tables[name];
        }

        private static DataTable NewTempTable(StandInConnection connection, string name, string columns)
        {
            if (connection.TempTables.Tables.Contains(name))
                throw new StandInException("There is already an object named '#" + name + "' in the database.");
            DataTable table = new DataTable(name);
            foreach (string definition in SplitTopLevel(columns))
            {
                string[] words = definition.Trim().Split(new[] { ' ', '\t', '\r', '\n' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string type = words.Length > 1 ? words[1].Trim().TrimStart('[').ToLowerInvariant() : "";
                table.Columns.Add(words[0].Trim('[', ']'), ClrType(Regex.Match(type, @"^\w+").Value));
            }
            return table;
        }

        private static Type ClrType(string sqlType)
        {
            switch (sqlType)
            {
                case "int": return typeof(int);
                case "bigint": return typeof(long);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "numeric": case "decimal": case "money": case "smallmoney": return typeof(decimal);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "date": case "datetime": case "smalldatetime": case "datetime2": return typeof(DateTime);
                default: return typeof(string);
            }
        }

        private static void InsertRow(DataTable table, string columnList, string valueList, StandInParameterCollection parameters)
        {
            List<string> values = SplitTopLevel(valueList);
            List<string> columns = columnList.Trim().Length > 0
                ? SplitTopLevel(columnList).Select(c => c.Trim().Trim('[', ']')).ToList()
                : table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            if (columns.Count != values.Count)
                throw new StandInException("The INSERT names " + columns.Count + " columns and " + values.Count + " values.");
            DataRow row = table.NewRow();
            for (int i = 0; i < columns.Count; i++)
            {
                object value = Value(values[i], parameters);
                DataColumn column = table.Columns[columns[i]];
                if (column == null) throw new StandInException("Invalid column name '" + columns[i] + "'.");
                row[column] = value == DBNull.Value ? value : Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
            }
            table.Rows.Add(row);
        }

        private static DataTable SelectFrom(StandInConnection connection, string from, string columnList, string where)
        {
            DataTable source;
            if (from.StartsWith("#")) source = TempTable(connection, from.Substring(1));
            else
            {
                string name = LastSegment(from);
                if (!connection.Content.Tables.Contains(name)) throw new StandInException("Invalid object name '" + from + "'.");
                source = connection.Content.Tables[name];
            }
            DataView view = new DataView(source);
            // The WHERE text is applied as a DataView RowFilter expression, not as T-SQL, so only
            // conditions that both syntaxes accept behave as they would on SQL Server.
            if (!string.IsNullOrWhiteSpace(where)) view.RowFilter = where;
            if (columnList.Trim() == "*") return view.ToTable();
            string[] columns = SplitTopLevel(columnList).Select(c => LastSegment(c.Trim())).ToArray();
            return view.ToTable(false, columns);
        }

        /// <summary>A value the SQL text gives: an @parameter's value or a literal.</summary>
        private static object Value(string text, StandInParameterCollection parameters)
        {
            return text.Trim().StartsWith("@") ? ((IDataParameter)parameters[text.Trim()]).Value : Literal(text);
        }

        /// <summary>A SQL literal: NULL, 'text' or a number.</summary>
        private static object Literal(string text)
        {
            text = text.Trim();
            if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return DBNull.Value;
            if (text.StartsWith("N'")) text = text.Substring(1);
            if (text.StartsWith("'") && text.EndsWith("'") && text.Length >= 2)
                return text.Substring(1, text.Length - 2).Replace("''", "'");
            decimal number;
            if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
            throw new StandInException("Incorrect syntax near '" + text + "'.");
        }

        /// <summary>Splits at the commas that stand outside brackets and quotes.</summary>
        private static List<string> SplitTopLevel(string text)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text)
            {
                // A doubled quote inside a literal toggles the quoted flag twice, so the comma
                // handling stays correct for 'it''s'.
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                if (c == ',' && depth == 0 && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }
    }

    public class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    /// <summary>Holds any provider's parameters: the reports hand in SqlParameter objects too.</summary>
    public class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return items; } }
        // as with SqlClient, a parameter belongs to one command's collection at a time
        private static readonly ConditionalWeakTable<object, StandInParameterCollection> owners =
            new ConditionalWeakTable<object, StandInParameterCollection>();

        public override int Add(object value)
        {
            StandInParameterCollection owner;
            if (owners.TryGetValue(value, out owner) && owner != this && owner.items.Contains((DbParameter)value))
                throw new ArgumentException("The parameter is already contained by another parameter collection.");
            owners.Remove(value);
            owners.Add(value, this);
            items.Add((DbParameter)value);
            return items.Count - 1;
        }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName)
        {
            return items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
    }

    public class StandInDataAdapter : DbDataAdapter
    {
    }
}
