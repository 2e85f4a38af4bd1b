// Stand-in for SqliteHelper of the maker's common library, which can't be had here: a small
// wrapper over System.Data.SQLite that opens one database file for the time it is used.
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace ZALRELIN.Common.Data
{
    public class SqliteHelper : IDisposable
    {
        private readonly SQLiteConnection connection;
        private readonly bool exists;

        /// <summary>
        /// Opens the database, making the file and its folder when they are missing.
        /// </summary>
        public SqliteHelper(string path, string password, bool readOnly)
        {
            exists = File.Exists(path);
            if (!exists)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            }
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = path;
            builder.ReadOnly = readOnly;
            if (!String.IsNullOrEmpty(password))
            {
                builder.Password = password;
            }
            connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
        }

        /// <summary>
        /// Whether the database file was there before this helper opened it.
        /// </summary>
        public bool Exists
        {
            get { return exists; }
        }

        public DataTable ExecuteDataTable(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public string ExecuteStringScalar(string sql)
        {
            using (SQLiteCommand command = CreateCommand(sql))
            {
                object value = command.ExecuteScalar();
                return value == null || value is DBNull ? null : Convert.ToString(value);
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        private SQLiteCommand CreateCommand(string sql, params SQLiteParameter[] parameters)
        {
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            command.Parameters.AddRange(parameters);
            return command;
        }
    }
}
