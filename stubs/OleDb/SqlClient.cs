// Stand-in for the System.Data.SqlClient members the program calls (Class_GetHSSJ is handed a connection to SQL Server,
// which PostgreSQL stands in for; Mono's own client speaks only to a real SQL Server). The same hand-on to PostgreSQL
// as the OleDb stand-in beside it; compiled into the program's assembly (warning CS0436 is expected).
using System.Data.OleDb;
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnection : OleDbConnection
    {
        public SqlConnection() { }
        public SqlConnection(string connectionString) : base(connectionString) { }
        public override void Open()
        {
            try { base.Open(); }
            catch (OleDbException e) { throw new SqlException(e); }
        }
    }

    public class SqlCommand : OleDbCommand
    {
        public SqlCommand() { }
        public SqlCommand(string cmdText) : base(cmdText) { }
        public SqlCommand(string cmdText, SqlConnection connection) : base(cmdText, connection) { }

        public override int ExecuteNonQuery()
        {
            try { return base.ExecuteNonQuery(); }
            catch (OleDbException e) { throw new SqlException(e); }
        }
        public new SqlDataReader ExecuteReader()
        {
            try { return Run(c => new SqlDataReader(c, c.ExecuteReader(), CommandBehavior.Default)); }
            catch (OleDbException e) { throw new SqlException(e); }
        }
    }

    public class SqlDataReader : OleDbDataReader
    {
        internal SqlDataReader(NpgsqlCommand command, NpgsqlDataReader pg, CommandBehavior behavior) : base(command, pg, behavior) { }
        public override bool Read()
        {
            try { return base.Read(); }
            catch (OleDbException e) { throw new SqlException(e); }
        }
    }

    /// <summary>What the database refused, as SqlClient reports it.</summary>
    public sealed class SqlException : DbException
    {
        internal SqlException(OleDbException e) : base(e.Message, e) { }
    }
}
