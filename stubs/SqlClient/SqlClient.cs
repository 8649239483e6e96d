// Stand-in for SQL Server and its client (Microsoft.Data.SqlClient), for machines where neither can
// be had. It keeps the client's names for the members XmlTool calls and runs XmlTool's T-SQL on a
// SQLite database file through Microsoft.Data.Sqlite; TSql.Translate turns the T-SQL forms that
// SQLite lacks into its own.
using System.Data;
using System.Data.Common;
using System.Net;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        private readonly string _connectionString;

        public SqlConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        internal SqliteConnection? Inner { get; private set; }
        public string DataSource { get; private set; } = string.Empty;
        public string Database { get; private set; } = string.Empty;

        /// <summary>
        /// Server (or Data Source) must be this machine. Database (or Initial Catalog) names the
        /// database: a file of that name beside the program, or a full path. A new one gets the
        /// schema.
        /// </summary>
        public void Open()
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            DataSource = Read(settings, "Server", "Data Source");
            Database = Read(settings, "Database", "Initial Catalog");
            string host = DataSource.Split('\\', ',')[0].Trim();
            // Any host other than this machine fails here with InvalidOperationException and no
            // network attempt, where the real SqlClient tries to reach the server and throws
            // SqlException.
            if (!IsThisMachine(host))
            {
                throw new InvalidOperationException($"A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible: '{DataSource}'.");
            }

            if (Database.Length == 0)
            {
                throw new InvalidOperationException("The connection string names no database.");
            }

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Database + ".sqlite");
            // A missing database file is created and given the embedded schema, whereas SQL Server
            // rejects a login to a database that does not exist.
            bool isNew = !File.Exists(path);
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            Inner.Open();
            if (isNew)
            {
                using var stream = typeof(SqlConnection).Assembly.GetManifestResourceStream("Schema.sql")!;
                using var command = Inner.CreateCommand();
                command.CommandText = new StreamReader(stream).ReadToEnd();
                command.ExecuteNonQuery();
            }
        }

        public SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(Inner!.BeginTransaction());
        }

        public void Dispose()
        {
            Inner?.Dispose();
        }

        private static string Read(DbConnectionStringBuilder settings, string key, string otherKey)
        {
            return Convert.ToString(settings.TryGetValue(key, out object? value) ? value : settings.TryGetValue(otherKey, out value) ? value : string.Empty)!.Trim();
        }

        private static bool IsThisMachine(string host)
        {
            if (host is "." or "(local)" or "localhost" || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return IPAddress.TryParse(host, out IPAddress? address) && IPAddress.IsLoopback(address);
        }
    }

    public sealed class SqlTransaction : IDisposable
    {
        internal SqlTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        public void Commit() => Inner.Commit();

        public void Rollback() => Inner.Rollback();

        public void Dispose() => Inner.Dispose();
    }

    public sealed class SqlCommand : IDisposable
    {
        private readonly SqliteCommand _inner;

        public SqlCommand(string commandText, SqlConnection connection, SqlTransaction? transaction = null)
        {
            // The connection must already be open, since a null Inner throws
            // NullReferenceException here; the real SqlCommand accepts an unopened connection and
            // fails only when it executes.
            _inner = connection.Inner!.CreateCommand();
            _inner.Transaction = transaction?.Inner;
            _inner.CommandText = TSql.Translate(commandText);
        }

        public SqlParameterCollection Parameters { get; } = new();

        public int ExecuteNonQuery()
        {
            return Prepare() ? _inner.ExecuteNonQuery() : -1;
        }

        public object? ExecuteScalar()
        {
            return Prepare() ? _inner.ExecuteScalar() : null;
        }

        public SqlDataReader ExecuteReader()
        {
            Prepare();
            return new SqlDataReader(_inner.ExecuteReader());
        }

        public void Dispose() => _inner.Dispose();

        /// <summary>Hands the parameters to SQLite; false when the translation left nothing to run.</summary>
        private bool Prepare()
        {
            _inner.Parameters.Clear();
            foreach (SqlParameter parameter in Parameters)
            {
                // Only the name and value reach SQLite: SqlDbType, Size, Precision and Scale are
                // ignored, and a null Value is sent as DBNull, where the real client reports the
                // parameter as not supplied.
                _inner.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }

            return _inner.CommandText.Trim().Length > 0;
        }
    }

    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object? value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SqlParameter(string parameterName, SqlDbType dbType, int size = 0)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
            Size = size;
        }

        public string ParameterName { get; }
        public SqlDbType SqlDbType { get; set; }
        public int Size { get; set; }
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public object? Value { get; set; }
    }

    public sealed class SqlParameterCollection : List<SqlParameter>
    {
        public SqlParameter this[string parameterName] => this.First(x => x.ParameterName == parameterName);

        public new SqlParameter Add(SqlParameter parameter)
        {
            base.Add(parameter);
            return parameter;
        }

        public SqlParameter Add(string parameterName, SqlDbType dbType, int size = 0) => Add(new SqlParameter(parameterName, dbType, size));

        public SqlParameter AddWithValue(string parameterName, object? value) => Add(new SqlParameter(parameterName, value));
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly SqliteDataReader _inner;

        internal SqlDataReader(SqliteDataReader inner)
        {
            _inner = inner;
        }

        public object this[string name] => _inner[name];

        public bool Read() => _inner.Read();

        public object GetValue(int ordinal) => _inner.GetValue(ordinal);

        public int GetInt32(int ordinal) => _inner.GetInt32(ordinal);

        public long GetInt64(int ordinal) => _inner.GetInt64(ordinal);

        public void Dispose() => _inner.Dispose();
    }
}
