// Stand-in for System.Data.OleDb, which Mono lacks (OLE DB providers are Windows components).
// Only the members the program calls, handing on to SQLite: the Data Source of the caller's
// OLE DB connection string names an SQLite file; Provider and the other keywords are left aside.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder oledb = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // ReadWrite: a missing file is an error at Open, as with a real provider.
            sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)oledb["Data Source"], Mode = SqliteOpenMode.ReadWrite }.ToString());
        }

        public void Open()
        {
            sqlite.Open();
            // WAL lets an update on a second connection go through while a reader is open.
            new SqliteCommand("PRAGMA journal_mode=WAL", sqlite).ExecuteNonQuery();
        }

        public void Close()
        {
            sqlite.Close();
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }
    }

    public class OleDbCommand
    {
        private readonly SqliteCommand comando;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            comando = new SqliteCommand(cmdText, connection.sqlite);
        }

        public int ExecuteNonQuery()
        {
            return comando.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(comando.ExecuteReader());
        }
    }

    public class OleDbDataReader
    {
        private readonly SqliteDataReader lettore;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            lettore = reader;
        }

        public bool Read()
        {
            return lettore.Read();
        }

        public object this[string name]
        {
            get { return lettore[name]; }
        }
    }
}
