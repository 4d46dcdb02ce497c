/*
 * Wraps one query on a connection of its own. The constructor runs the SQL and exposes the open
 * reader as rdr, and Close must be called afterwards to release the reader, command and
 * connection.
 */
using System;
using System.Data.SqlClient;

namespace QwikAccessEditor
{
    class SQLSelect
    {
        SqlConnection cn = new DatabaseConnection().cn;
        SqlCommand cmd;
        public SqlDataReader rdr;

        public SQLSelect(string sqlstr, string callFrom)
        {
            try
            {
                cmd = new SqlCommand(sqlstr, cn);
                rdr = cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                if (callFrom != null)
                    GlobalClass.Log(callFrom + " Error - " + ex.Message);
                // On failure rdr stays null, which Close tolerates.
                this.Close();
            }
        }

        public void Close()
        {
            try
            {
                rdr?.Close();
            }
            catch { }
            try
            {
                rdr?.Dispose();
                cmd.Dispose();
                cn.Dispose();
            }
            catch { }
        }
    }
}
