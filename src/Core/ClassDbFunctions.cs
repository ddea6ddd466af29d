/*
 * Runs SQL with positional parameters against the PostgreSQL database named by the "CAS"
 * connection string, and returns a filled table, a scalar as text or an affected-row count. Each
 * public method gets an opened command from CreateCommand. Its two using blocks then dispose that
 * command and its connection, so no connection lives past one call.
 */
using System.Configuration;
using System.Data;
using Npgsql;

namespace Cylaza.Sysatro.CAS.Core
{
    /// <summary>
    /// Data access shared by the BLL classes. Each value is bound in order as @p0, @p1, ...
    /// </summary>
    public class ClassDbFunctions
    {
        private NpgsqlCommand CreateCommand(string sql, object[] values)
        {
            NpgsqlConnection con = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["CAS"].ConnectionString);
            NpgsqlCommand cmd = new NpgsqlCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
            {
                // The value at index i binds to @pi, so the order of the arguments must match the
                // numbering in the SQL.
                cmd.Parameters.AddWithValue("p" + i, values[i]);
            }
            // The connection is opened here, and the caller must dispose cmd.Connection; each
            // public method does this with its second using.
            con.Open();
            return cmd;
        }

        public DataTable GetDataTable(string sql, params object[] values)
        {
            DataTable dt = new DataTable();
            using (NpgsqlCommand cmd = CreateCommand(sql, values))
            using (cmd.Connection)
            {
                new NpgsqlDataAdapter(cmd).Fill(dt);
            }
            return dt;
        }

        public string GetScalar(string sql, params object[] values)
        {
            using (NpgsqlCommand cmd = CreateCommand(sql, values))
            using (cmd.Connection)
            {
                // Convert.ToString gives "" both for no row (null) and for a database NULL
                // (DBNull), so callers can't tell them apart.
                return System.Convert.ToString(cmd.ExecuteScalar());
            }
        }

        public int ExecuteUpdate(string sql, params object[] values)
        {
            using (NpgsqlCommand cmd = CreateCommand(sql, values))
            using (cmd.Connection)
            {
                // The result is the affected-row count, which is 0 when the WHERE clause matches
                // nothing.
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
