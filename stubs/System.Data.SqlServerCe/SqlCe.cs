// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is native Windows code.
// A project file here is a SQLite database; the work is handed on to Mono.Data.Sqlite.
// LINQ to SQL recognises SqlCeConnection by its name, takes SqlCeDataReader from this module and
// writes SQL CE's dialect; SqlCeCommand rewrites the two forms SQLite lacks.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// SqlCeException carries only a message and an inner exception in this stub; SQL Server
    /// Compact's exception also exposes an Errors collection of SqlCeError and a NativeError code.
    /// </summary>
    [Serializable]
    public class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message) { }
        public SqlCeException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A connection to one database file. Takes "Data Source", "File Mode" ("Read Write", "Read Only",
    /// "Shared Read", "Exclusive"), "Encrypt", "LCID" and "Temp File Directory"; the read modes open read-only.
    /// While open it holds the file with the sharing its File Mode allows, so a file that another holder
    /// keeps from writing cannot be opened "Read Write".
    /// </summary>
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;
        private string _dataSource;
        private bool _readOnly;
        private FileAccess _access;
        private FileShare _share;
        private FileStream _hold;
        private SqliteConnection _inner;

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                // "Encrypt", "LCID" and "Temp File Directory" are parsed by the builder but never
                // read, so in this stub they change nothing, whereas SQL Server Compact uses them
                // to encrypt the file, set a new database's locale and place its temporary files.
                var builder = new DbConnectionStringBuilder { ConnectionString = value };
                object source, mode;
                _dataSource = builder.TryGetValue("Data Source", out source) ? (string)source : null;
                string fileMode = builder.TryGetValue("File Mode", out mode) ? ((string)mode).Trim() : "Read Write";
                switch (fileMode.ToLowerInvariant())
                {
                    case "read only":
                        SetMode(true, FileAccess.Read, FileShare.ReadWrite);
                        break;
                    case "shared read":
                        SetMode(true, FileAccess.Read, FileShare.Read);
                        break;
                    case "read write":
                        SetMode(false, FileAccess.ReadWrite, FileShare.ReadWrite);
                        break;
                    case "exclusive":
                        SetMode(false, FileAccess.ReadWrite, FileShare.None);
                        break;
                    default:
                        throw new SqlCeException("Unknown File Mode '" + fileMode + "'.");
                }
                _connectionString = value;
            }
        }

        private void SetMode(bool readOnly, FileAccess access, FileShare share)
        {
            _readOnly = readOnly;
            _access = access;
            _share = share;
        }

        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return _dataSource; } }
        /// <summary>
        /// A fixed "4.0" in this stub; SQL Server Compact reports the full build number of its
        /// engine.
        /// </summary>
        public override string ServerVersion { get { return "4.0"; } }

        public override ConnectionState State
        {
            get { return _inner == null ? ConnectionState.Closed : _inner.State; }
        }

        internal SqliteConnection Inner { get { return _inner; } }

        /// <summary>Opens the file; a missing file or one that is not a database throws SqlCeException.</summary>
        public override void Open()
        {
            if (_inner != null && _inner.State == ConnectionState.Open) return;
            if (string.IsNullOrEmpty(_dataSource) || !File.Exists(_dataSource))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + _dataSource + " ]");
            try
            {
                _hold = new FileStream(_dataSource, FileMode.Open, _access, _share);
            }
            catch (IOException e)
            {
                throw new SqlCeException("The database file is in use. [ Data Source = " + _dataSource + " ]", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new SqlCeException("Access to the database file is not allowed. [ Data Source = " + _dataSource + " ]", e);
            }
            var inner = new SqliteConnection(string.Format("Data Source={0};Read Only={1};FailIfMissing=True;Pooling=False",
                _dataSource, _readOnly ? "True" : "False"));
            try
            {
                inner.Open();
                using (var probe = inner.CreateCommand())
                {
                    probe.CommandText = "SELECT count(*) FROM sqlite_master";
                    probe.ExecuteScalar();
                }
            }
            catch (SqliteException e)
            {
                inner.Dispose();
                ReleaseHold();
                throw new SqlCeException("The file is not a valid database file. [ Data Source = " + _dataSource + " ]", e);
            }
            _inner = inner;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_inner == null) return;
            _inner.Dispose();
            _inner = null;
            ReleaseHold();
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, RequireOpen().BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        private void ReleaseHold()
        {
            if (_hold == null) return;
            _hold.Dispose();
            _hold = null;
        }

        private SqliteConnection RequireOpen()
        {
            if (_inner == null) throw new InvalidOperationException("The connection is not open.");
            return _inner;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }
        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A command; SQL CE's "SELECT TOP (n)" and "CONVERT(Int,@@IDENTITY)" are put in SQLite's words.</summary>
    public sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s*\((\d+)\)\s", RegexOptions.IgnoreCase);
        private static readonly Regex Identity = new Regex(@"CONVERT\s*\(\s*Int\s*,\s*@@IDENTITY\s*\)", RegexOptions.IgnoreCase);
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameter CreateDbParameter()
        {
            return _inner.CreateParameter();
        }

        public override void Cancel()
        {
            _inner.Cancel();
        }

        /// <summary>
        /// Does nothing in this stub; in SQL Server Compact it creates a compiled version of the
        /// command so repeated runs reuse it.
        /// </summary>
        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            return Run(() => Bind().ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return Run(() => Bind().ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(() => new SqlCeDataReader(Bind().ExecuteReader(behavior)));
        }

        private SqliteCommand Bind()
        {
            if (_connection == null || _connection.Inner == null)
                throw new InvalidOperationException("The command has no open connection.");
            _inner.Connection = _connection.Inner;
            _inner.Transaction = _transaction == null ? null : _transaction.Inner;
            _inner.CommandText = Translate(CommandText);
            return _inner;
        }

        internal static string Translate(string sql)
        {
            if (sql == null) return null;
            sql = Identity.Replace(sql, "last_insert_rowid()");
            Match top = Top.Match(sql);
            if (top.Success)
                sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            return sql;
        }

        private static T Run<T>(Func<T> work)
        {
            try
            {
                return work();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>The reader LINQ to SQL reads rows through; it hands each call to SQLite's reader.</summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            _inner = inner;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }
        public override bool GetBoolean(int ordinal) { return _inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return _inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return _inner.GetDouble(ordinal); }
        public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return _inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return _inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return _inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return _inner.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
        public override string GetString(int ordinal) { return _inner.GetString(ordinal); }
        public override object GetValue(int ordinal) { return _inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return _inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override bool NextResult() { return _inner.NextResult(); }
        public override bool Read() { return _inner.Read(); }
        public override System.Collections.IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override void Close() { _inner.Close(); }
        public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
    }
}
