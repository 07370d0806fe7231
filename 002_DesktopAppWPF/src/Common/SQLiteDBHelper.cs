using System.Data;
using System.Data.SQLite;

namespace DesktopAppWPF.Common
{
    /// <summary>
    /// Runs SQL on one SQLite database file. Each call opens and closes its own connection, so
    /// the file is never left locked by a helper that nobody closes.
    /// </summary>
    public class SQLiteDBHelper
    {
        private readonly string mConnectionString;

        public SQLiteDBHelper(string dbFile)
        {
            mConnectionString = new SQLiteConnectionStringBuilder { DataSource = dbFile }.ToString();
        }

        /// <summary>
        /// Creates the file and runs each statement of the schema in it.
        /// </summary>
        public static void CreateDB(string dbFile, string[] sqls)
        {
            SQLiteConnection.CreateFile(dbFile);
            SQLiteDBHelper helper = new SQLiteDBHelper(dbFile);
            foreach (string sql in sqls)
            {
                helper.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// Runs one or more statements in a single transaction and returns the rows changed.
        /// </summary>
        public int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = Open())
            using (SQLiteTransaction tran = conn.BeginTransaction())
            using (SQLiteCommand cmd = CreateCommand(conn, sql, parameters))
            {
                int rows = cmd.ExecuteNonQuery();
                tran.Commit();
                return rows;
            }
        }

        public object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = Open())
            using (SQLiteCommand cmd = CreateCommand(conn, sql, parameters))
            {
                return cmd.ExecuteScalar();
            }
        }

        public DataTable ExecuteDataTable(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = Open())
            using (SQLiteCommand cmd = CreateCommand(conn, sql, parameters))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        /// <summary>
        /// Every call has closed its connection already, so nothing is left to release.
        /// </summary>
        public void Close()
        {
        }

        private SQLiteConnection Open()
        {
            SQLiteConnection conn = new SQLiteConnection(mConnectionString);
            conn.Open();
            return conn;
        }

        private static SQLiteCommand CreateCommand(SQLiteConnection conn, string sql, SQLiteParameter[] parameters)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }
    }
}
