using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace XTagger.DAL
{
    /// <summary>
    /// Runs the catalogue's statements, one connection each. Selects and where-clauses run as the
    /// caller wrote them; the values of Insert and Update are bound as parameters named after
    /// their columns.
    /// </summary>
    public class SQLiteDatabase
    {
        private static volatile bool writing;
        private readonly string connStr;

        public SQLiteDatabase(string connStr)
        {
            this.connStr = connStr;
        }

        /// <summary>
        /// True while an insert, update or delete runs.
        /// </summary>
        public static bool Writing
        {
            get { return writing; }
        }

        public DataTable GetDataTable(string sql)
        {
            DataTable table = new DataTable();
            using (SQLiteConnection cnn = new SQLiteConnection(connStr))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, cnn))
            {
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// On success id holds the new row's id.
        /// </summary>
        public bool Insert(string tableName, Dictionary<string, string> data, out int id)
        {
            long rowId;
            string sql = String.Format("insert into {0} ({1}) values ({2});", tableName,
                String.Join(", ", data.Keys), String.Join(", ", data.Keys.Select(k => "@" + k)));
            bool inserted = Execute(sql, data, out rowId) == 1;
            id = inserted ? (int)rowId : 0;
            return inserted;
        }

        /// <summary>
        /// False when no row matches the where-clause.
        /// </summary>
        public bool Update(string tableName, Dictionary<string, string> data, string where)
        {
            long rowId;
            string sql = String.Format("update {0} set {1} where {2};", tableName,
                String.Join(", ", data.Keys.Select(k => k + " = @" + k)), where);
            return Execute(sql, data, out rowId) > 0;
        }

        public bool Delete(string tableName, string where)
        {
            long rowId;
            return Execute(String.Format("delete from {0} where {1};", tableName, where), new Dictionary<string, string>(), out rowId) > 0;
        }

        /// <summary>
        /// Empties the catalogue tables; INFO and DBinfo keep their rows.
        /// </summary>
        public void ClearDB()
        {
            long rowId;
            Execute("delete from FILE_TAG; delete from AUTO_TAG; delete from QS_TAG; delete from NOTE_TAG; " +
                "delete from FILE; delete from TAG; delete from QUICK_SEARCH; delete from NOTE;",
                new Dictionary<string, string>(), out rowId);
        }

        private int Execute(string sql, Dictionary<string, string> data, out long rowId)
        {
            writing = true;
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(connStr))
                using (SQLiteCommand cmd = new SQLiteCommand(sql, cnn))
                {
                    foreach (KeyValuePair<string, string> pair in data)
                        cmd.Parameters.AddWithValue("@" + pair.Key, (object)pair.Value ?? DBNull.Value);
                    cnn.Open();
                    int rows = cmd.ExecuteNonQuery();
                    rowId = cnn.LastInsertRowId;
                    return rows;
                }
            }
            finally
            {
                writing = false;
            }
        }
    }
}
