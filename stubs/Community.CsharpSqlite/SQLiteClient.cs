// Stand-in for the C# SQLite client (Community.CsharpSqlite.SQLiteClient), which no registry serves.
// Only the members IncrementalDb calls; the work is handed on to Mono.Data.Sqlite.
// Parameters are bound by position ("?"), as the callers write them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Community.CsharpSqlite.SQLiteClient
{
    public class SqliteConnection : IDisposable
    {
        private readonly Mono.Data.Sqlite.SqliteConnection _connection;

        /// <summary>
        /// connectionString: "Version=3, uri=file:&lt;path&gt;"
        /// </summary>
        public SqliteConnection(string connectionString)
        {
            string path = "";
            foreach (string part in connectionString.Split(','))
            {
                string item = part.Trim();
                if (item.StartsWith("uri=", StringComparison.OrdinalIgnoreCase))
                {
                    path = item.Substring(4);
                    if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Substring(5);
                    }
                }
            }
            _connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + path + ";Version=3");
        }

        public void Open()
        {
            _connection.Open();
        }

        public DbTransaction BeginTransaction()
        {
            return _connection.BeginTransaction();
        }

        public DbCommand CreateCommand()
        {
            return new SqliteCommand(_connection.CreateCommand());
        }

        public long LastInsertRowId
        {
            get
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT last_insert_rowid()";
                    return Convert.ToInt64(cmd.ExecuteScalar());
                }
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }

    public class SqliteParameter : DbParameter
    {
        public SqliteParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
            DbType = dbType;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    /// <summary>
    /// command whose parameters are handed on by position when it runs
    /// </summary>
    internal class SqliteCommand : DbCommand
    {
        private readonly Mono.Data.Sqlite.SqliteCommand _command;
        private readonly SqliteParameterCollection _parameters = new SqliteParameterCollection();

        public SqliteCommand(Mono.Data.Sqlite.SqliteCommand command)
        {
            _command = command;
        }

        private void BindParameters()
        {
            _command.Parameters.Clear();
            foreach (SqliteParameter p in _parameters)
            {
                // ParameterName is not passed on, so each value binds to whichever placeholder
                // sits at its position in the list; in this stub a named placeholder is not
                // matched by name, unlike the C# SQLite client, which also binds parameters by
                // their names.
                _command.Parameters.Add(new Mono.Data.Sqlite.SqliteParameter(p.DbType) { Value = p.Value });
            }
        }

        public override string CommandText { get { return _command.CommandText; } set { _command.CommandText = value; } }
        public override int CommandTimeout { get { return _command.CommandTimeout; } set { _command.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _command.CommandType; } set { _command.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _command.UpdatedRowSource; } set { _command.UpdatedRowSource = value; } }
        protected override DbConnection DbConnection { get { return _command.Connection; } set { _command.Connection = (Mono.Data.Sqlite.SqliteConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
        protected override DbTransaction DbTransaction { get { return _command.Transaction; } set { _command.Transaction = (Mono.Data.Sqlite.SqliteTransaction)value; } }
        public override void Cancel() { _command.Cancel(); }
        public override void Prepare() { _command.Prepare(); }
        protected override DbParameter CreateDbParameter() { return new SqliteParameter(null, DbType.String); }

        public override int ExecuteNonQuery()
        {
            BindParameters();
            return _command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            BindParameters();
            return _command.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            BindParameters();
            return _command.ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _command.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    internal class SqliteParameterCollection : DbParameterCollection
    {
        private readonly List<SqliteParameter> _list = new List<SqliteParameter>();

        public override int Count { get { return _list.Count; } }
        public override object SyncRoot { get { return ((ICollection)_list).SyncRoot; } }
        public override int Add(object value) { _list.Add((SqliteParameter)value); return _list.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { _list.Clear(); }
        public override bool Contains(object value) { return _list.Contains(value as SqliteParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_list).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
        public override int IndexOf(object value) { return _list.IndexOf(value as SqliteParameter); }
        public override int IndexOf(string parameterName) { return _list.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { _list.Insert(index, (SqliteParameter)value); }
        public override void Remove(object value) { _list.Remove(value as SqliteParameter); }
        public override void RemoveAt(int index) { _list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _list[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _list[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _list[index] = (SqliteParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _list[IndexOf(parameterName)] = (SqliteParameter)value; }
    }
}
