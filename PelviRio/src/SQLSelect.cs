/*
 * Runs one SQL query on a connection taken from DatabaseConnection when the object is created, and
 * exposes the open reader as rdr for the caller to read. On failure, the error is logged under
 * callFrom unless callFrom is null, everything is closed, and rdr stays null.
 */
using System;
using System.Data.SqlClient;

namespace PelviRio
{
    class SQLSelect
    {
        SqlConnection cn = new DatabaseConnection().cn;
        SqlCommand cmd;
        public SqlDataReader rdr;

        public SQLSelect(string sqlstr, string callFrom = "SQLSelect")
        {
            try
            {
                cmd = new SqlCommand(sqlstr, cn);
                rdr = cmd.ExecuteReader();
            }
            catch (Exception exp)
            {
                if (callFrom != null)
                {
                    GlobalClass.Log(callFrom + " Error - " + exp.Message);
                }
                Close();
            }
        }

        /// <summary>
        /// The reader is closed in its own try, so a null reader's exception cannot skip disposing
        /// the command and connection.
        /// </summary>
        public void Close()
        {
            try { rdr.Close(); }
            catch { }

            try
            {
                if (rdr != null)
                {
                    rdr.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                cn.Dispose();
            }
            catch { }
        }
    }
}
