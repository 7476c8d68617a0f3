// Part of the company server stand-in: small helpers over the machine's SQLite (Mono.Data.Sqlite).
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Mono.Data.Sqlite;

namespace IxlaVo.Server
{
    static class Sql
    {
        public static SqliteConnection Open(string path)
        {
            var c = new SqliteConnection("Data Source=" + path);
            c.Open();
            return c;
        }

        static SqliteCommand Command(SqliteConnection c, string sql, (string, object)[] ps)
        {
            var cmd = new SqliteCommand(sql, c);
            foreach (var (name, value) in ps)
                cmd.Parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
            return cmd;
        }

        public static int Exec(SqliteConnection c, string sql, params (string, object)[] ps)
        {
            using (var cmd = Command(c, sql, ps))
                return cmd.ExecuteNonQuery();
        }

        public static object Scalar(SqliteConnection c, string sql, params (string, object)[] ps)
        {
            using (var cmd = Command(c, sql, ps))
                return cmd.ExecuteScalar();
        }

        public static DataTable Query(SqliteConnection c, string sql, params (string, object)[] ps)
        {
            using (var cmd = Command(c, sql, ps))
            using (var da = new SqliteDataAdapter(cmd))
            {
                var dt = new DataTable();
                da.Fill(dt);
                return dt;
            }
        }

        public static string Resource(string name)
        {
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            using (var r = new StreamReader(s))
                return r.ReadToEnd();
        }
    }
}
