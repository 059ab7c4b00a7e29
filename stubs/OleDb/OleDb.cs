// Stand-in for System.Data.OleDb over SQL Server: Mono's OleDb only throws "not implemented" and SQL Server can't be
// had here, so these classes hand every statement on to PostgreSQL through Npgsql. They are compiled into the
// program's own assembly and take the place of the framework's types there (warning CS0436 is expected).
// A "Provider=SQLOLEDB;Data Source=host[,port];Initial Catalog=db;User ID=..;Password=.." string opens the PostgreSQL
// database named by PGDATABASE (default "velretro") on that host, with the schema named like the catalogue first on
// its search path. SQL goes through PgDialect; the T-SQL built-ins come from tsql.sql, installed on first use.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.OleDb
{
    /// <summary>
    /// Only two of System.Data.OleDb's OleDbType members exist here.
    /// </summary>
    public enum OleDbType { VarChar = 200, VarBinary = 204 }

    public class OleDbConnection : DbConnection
    {
        private static readonly object installLock = new object();
        private static readonly HashSet<string> installed = new HashSet<string>();
        private string connectionString = "";
        internal NpgsqlConnection Pg;

        public OleDbConnection() { }
        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; if (Pg != null) { Pg.Dispose(); Pg = null; } }
        }
        public override string Database { get { return Element("Initial Catalog") ?? ""; } }
        public override string DataSource { get { return Element("Data Source") ?? ""; } }
        public override string ServerVersion { get { return Pg == null ? "" : Pg.ServerVersion; } }
        public override ConnectionState State { get { return Pg == null ? ConnectionState.Closed : Pg.State; } }
        /// <summary>
        /// Always throws in this stub, whereas the real OleDbConnection switches to the named
        /// database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        internal string Element(string key)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int i = part.IndexOf('=');
                if (i > 0 && part.Substring(0, i).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return part.Substring(i + 1).Trim();
            }
            return null;
        }

        /// <summary>The Npgsql connection string for this connection's SQL Server one.</summary>
        internal string PgConnectionString()
        {
            string source = Element("Data Source") ?? Element("Server") ?? "127.0.0.1";
            string[] hostPort = source.Split(',', ':');
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder();
            b.Host = hostPort[0].Trim() == "" || hostPort[0].Trim() == "." || hostPort[0].Trim().Equals("(local)", StringComparison.OrdinalIgnoreCase) ? "127.0.0.1" : hostPort[0].Trim();
            if (hostPort.Length > 1) b.Port = int.Parse(hostPort[1]);
            b.Database = Environment.GetEnvironmentVariable("PGDATABASE") ?? "velretro";
            b.Username = Element("User ID") ?? Element("UID") ?? Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
            b.Password = Element("Password") ?? Element("PWD") ?? "";
            b.SearchPath = Schema + ",public";
            b.CommandTimeout = 0;
            b.Pooling = false;  // each test schema is its own connection string: pooled idle connections of every one would outlast the run
            return b.ConnectionString;
        }
        internal string Schema { get { string c = Element("Initial Catalog") ?? Element("Database"); return string.IsNullOrEmpty(c) ? "public" : c.ToLowerInvariant(); } }

        public override void Open()
        {
            if (Pg != null && Pg.State == ConnectionState.Open) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            try
            {
                Pg = new NpgsqlConnection(PgConnectionString());
                Pg.Open();
                Install();
            }
            catch (Exception e)
            {
                if (Pg != null) Pg.Dispose();
                Pg = null;
                throw OleDbException.From(e, "");
            }
        }

        /// <summary>The T-SQL built-ins once per database; a catalogue with no schema is refused, except master, as SQL Server refuses it.</summary>
        private void Install()
        {
            lock (installLock)
            {
                string db = Pg.Host + "/" + Pg.Database;
                if (!installed.Contains(db))
                {
                    using (Stream s = typeof(OleDbConnection).Assembly.GetManifestResourceStream("tsql.sql"))
                    using (StreamReader r = new StreamReader(s))
                    using (NpgsqlCommand c = new NpgsqlCommand(r.ReadToEnd(), Pg))
                        c.ExecuteNonQuery();
                    Pg.ReloadTypes();  // Npgsql read the types when this connection opened, before tsql.sql made citext
                    installed.Add(db);
                }
            }
            if (Schema != "master")
                using (NpgsqlCommand c = new NpgsqlCommand("select count(*) from pg_namespace where nspname = @s", Pg))
                {
                    c.Parameters.AddWithValue("s", Schema);
                    if ((long)c.ExecuteScalar() == 0)
                        throw new InvalidOperationException("Cannot open database \"" + Schema + "\" requested by the login. The login failed.");
                }
        }

        public override void Close()
        {
            if (Pg != null) { Pg.Dispose(); Pg = null; }
        }
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolationLevel argument is ignored here; the real class begins the transaction
            // at the level asked for.
            return new OleDbTransaction(this, Pg.BeginTransaction());
        }
        public new OleDbTransaction BeginTransaction() { return (OleDbTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted); }
        public new OleDbCommand CreateCommand() { return new OleDbCommand("", this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        /// <summary>The database's tables (TABLE_NAME, TABLE_TYPE), as GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null).</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable t = new DataTable();
            using (OleDbDataAdapter a = new OleDbDataAdapter("select table_name as \"TABLE_NAME\", table_type as \"TABLE_TYPE\" from information_schema.tables where table_schema = current_schema()", this))
                a.Fill(t);
            return t;
        }
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbTransaction : DbTransaction
    {
        private readonly OleDbConnection connection;
        internal readonly NpgsqlTransaction Pg;
        internal OleDbTransaction(OleDbConnection connection, NpgsqlTransaction pg) { this.connection = connection; Pg = pg; }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Pg.IsolationLevel; } }
        public override void Commit() { Pg.Commit(); }
        public override void Rollback() { Pg.Rollback(); }
    }

    public class OleDbCommand : DbCommand
    {
        private OleDbConnection connection;
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand() { CommandText = ""; }
        public OleDbCommand(string cmdText) { CommandText = cmdText; }
        public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; this.connection = connection; }
        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never used. Every command runs with no time limit, unlike the real class,
        /// which enforces this value.
        /// </summary>
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// Stored but ignored. Text is always sent as SQL, so CommandType.StoredProcedure is not
        /// honoured as it is in the real class.
        /// </summary>
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OleDbConnection Connection { get { return connection; } set { connection = value; } }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (OleDbConnection)value; } }
        public new OleDbTransaction Transaction { get; set; }
        protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (OleDbTransaction)value; } }
        public new OleDbParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }
        /// <summary>
        /// Does nothing here; the real Cancel tries to stop a running command, and the real Prepare
        /// prepares it on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        /// <summary>The PostgreSQL command for this one: its text translated and its ? parameters bound by position.</summary>
        private NpgsqlCommand Pg()
        {
            if (connection == null) throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            if (connection.State != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            NpgsqlCommand c = new NpgsqlCommand(PgDialect.Translate(CommandText), connection.Pg, Transaction == null ? null : Transaction.Pg);
            c.CommandTimeout = 0;
            for (int i = 0; i < parameters.Count; i++)
            {
                object v = parameters[i].Value;
                // Only each parameter's Value is passed; OleDbType, Size and Direction are
                // ignored, whereas the real provider uses them.
                c.Parameters.AddWithValue("p" + i, v ?? DBNull.Value);
            }
            return c;
        }

        internal T Run<T>(Func<NpgsqlCommand, T> f)
        {
            NpgsqlCommand c = null;
            try
            {
                c = Pg();
                return f(c);
            }
            catch (PostgresException e) { throw OleDbException.From(e, CommandText); }
            catch (NpgsqlException e) { throw OleDbException.From(e, CommandText); }
            catch (FormatException e) { throw OleDbException.From(e, CommandText); }
            catch (InvalidCastException e) { throw OleDbException.From(e, CommandText); }
        }

        public override int ExecuteNonQuery() { return Run(c => { using (c) return c.ExecuteNonQuery(); }); }
        public override object ExecuteScalar() { return Run(c => { using (c) return c.ExecuteScalar(); }); }
        public new OleDbDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return Run(c => new OleDbDataReader(c, c.ExecuteReader(behavior & ~CommandBehavior.SequentialAccess), behavior));
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
    }

    /// <summary>The rows PostgreSQL returned, read as the program reads an OleDb reader over SQL Server.</summary>
    public class OleDbDataReader : DbDataReader
    {
        private readonly NpgsqlCommand command;
        private readonly NpgsqlDataReader pg;
        private readonly CommandBehavior behavior;
        internal protected OleDbDataReader(NpgsqlCommand command, NpgsqlDataReader pg, CommandBehavior behavior) { this.command = command; this.pg = pg; this.behavior = behavior; }

        public override bool Read()
        {
            try { return pg.Read(); }
            catch (PostgresException e) { throw OleDbException.From(e, command.CommandText); }
        }
        public override bool NextResult() { return pg.NextResult(); }
        public override void Close()
        {
            pg.Close();
            command.Dispose();
            if ((behavior & CommandBehavior.CloseConnection) != 0) command.Connection.Close();
        }
        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return pg.FieldCount; } }
        public override bool HasRows { get { return pg.HasRows; } }
        public override bool IsClosed { get { return pg.IsClosed; } }
        public override int RecordsAffected { get { return pg.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override string GetName(int ordinal) { return pg.GetName(ordinal); }
        public override int GetOrdinal(string name) { return pg.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return pg.GetDataTypeName(ordinal); }
        /// <summary>PostgreSQL's bigint counts and sums are SQL Server's int (the schema holds no bigint).</summary>
        public override Type GetFieldType(int ordinal) { Type t = pg.GetFieldType(ordinal); return t == typeof(long) ? typeof(int) : t; }
        public override DataTable GetSchemaTable() { return pg.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override bool IsDBNull(int ordinal) { return pg.IsDBNull(ordinal); }
        public override object GetValue(int ordinal) { object v = pg.GetValue(ordinal); return v is long ? (object)checked((int)(long)v) : v; }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        /// <summary>A NULL throws as it does over OleDb; other values convert (PostgreSQL may hand back a wider type).</summary>
        private object NotNull(int ordinal)
        {
            object v = GetValue(ordinal);
            if (v is DBNull) throw new InvalidCastException("Specified cast is not valid.");
            return v;
        }
        public override string GetString(int ordinal) { object v = NotNull(ordinal); return v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override char GetChar(int ordinal) { return GetString(ordinal)[0]; }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(NotNull(ordinal), CultureInfo.InvariantCulture); }
        public override Guid GetGuid(int ordinal) { return pg.GetGuid(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return pg.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return pg.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
    }

    public class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(OleDbCommand selectCommand) { SelectCommand = selectCommand; }
        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection) { SelectCommand = new OleDbCommand(selectCommandText, connection); }
        public OleDbDataAdapter(string selectCommandText, string connectionString) : this(selectCommandText, new OleDbConnection(connectionString)) { }
        public new OleDbCommand SelectCommand { get { return (OleDbCommand)base.SelectCommand; } set { base.SelectCommand = value; } }
    }

    public sealed class OleDbParameter : DbParameter
    {
        public OleDbParameter() { ParameterName = ""; }
        public OleDbParameter(string name, object value) { ParameterName = name; Value = value; }
        public OleDbParameter(string name, OleDbType type) { ParameterName = name; OleDbType = type; }
        public OleDbParameter(string name, OleDbType type, int size) : this(name, type) { Size = size; }
        public OleDbType OleDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override int Size { get; set; }
        /// <summary>
        /// Empty in this stub; the real method resets DbType to the type inferred from Value.
        /// </summary>
        public override void ResetDbType() { }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> list = new List<OleDbParameter>();
        public OleDbParameter Add(OleDbParameter p) { list.Add(p); return p; }
        public OleDbParameter Add(string name, OleDbType type, int size) { return Add(new OleDbParameter(name, type, size)); }
        public OleDbParameter Add(string name, OleDbType type) { return Add(new OleDbParameter(name, type)); }
        public OleDbParameter AddWithValue(string name, object value) { return Add(new OleDbParameter(name, value)); }
        public new OleDbParameter this[int index] { get { return list[index]; } set { list[index] = value; } }
        public override int Add(object value) { list.Add((OleDbParameter)value); return list.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { list.Clear(); }
        public override bool Contains(object value) { return list.Contains((OleDbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        public override int Count { get { return list.Count; } }
        public override IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        protected override DbParameter GetParameter(int index) { return list[index]; }
        protected override DbParameter GetParameter(string name) { return list[IndexOf(name)]; }
        public override int IndexOf(object value) { return list.IndexOf((OleDbParameter)value); }
        public override int IndexOf(string name) { return list.FindIndex(p => p.ParameterName == name); }
        public override void Insert(int index, object value) { list.Insert(index, (OleDbParameter)value); }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override void Remove(object value) { list.Remove((OleDbParameter)value); }
        public override void RemoveAt(int index) { list.RemoveAt(index); }
        public override void RemoveAt(string name) { list.RemoveAt(IndexOf(name)); }
        protected override void SetParameter(int index, DbParameter value) { list[index] = (OleDbParameter)value; }
        protected override void SetParameter(string name, DbParameter value) { list[IndexOf(name)] = (OleDbParameter)value; }
        public override object SyncRoot { get { return list; } }
    }

    public sealed class OleDbError
    {
        internal OleDbError(string message, string source, string state) { Message = message; Source = source; SQLState = state; }
        public string Message { get; private set; }
        public string Source { get; private set; }
        public string SQLState { get; private set; }
        /// <summary>
        /// Always 0 here, unlike the real property, which holds the provider's native error code.
        /// </summary>
        public int NativeError { get { return 0; } }
        public override string ToString() { return Message; }
    }

    public sealed class OleDbErrorCollection : List<OleDbError> { }

    /// <summary>What the database refused; Errors holds the one error PostgreSQL reported.</summary>
    public sealed class OleDbException : DbException
    {
        private OleDbException(string message, Exception inner, OleDbErrorCollection errors) : base(message, inner) { Errors = errors; }
        public OleDbErrorCollection Errors { get; private set; }
        internal static OleDbException From(Exception e, string sql)
        {
            PostgresException p = e as PostgresException;
            OleDbErrorCollection errors = new OleDbErrorCollection();
            errors.Add(new OleDbError(e.Message, "PostgreSQL", p == null ? "" : p.SqlState));
            return new OleDbException(e.Message, e, errors);
        }
    }
}
