/*
 * Runs one query on a new connection from DatabaseConnection as soon as it is constructed, and
 * leaves the open reader in rdr for the caller to walk. The caller must then call Close to release
 * the reader, command and connection. If the query fails, the error is logged unless callFrom is
 * null, and everything is released at once.
 */
using System;
using System.Data.SqlClient;

namespace ValbeVio
{
    class SQLSelect
    {
        private SqlConnection cn = new DatabaseConnection().cn;
        private SqlCommand cmd;
        public SqlDataReader rdr;

        public SQLSelect(string sqlstr, string callFrom = "SQLSelect")
        {
            try
            {
                cmd = new SqlCommand(sqlstr, cn);

                rdr = cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                if (callFrom != null)
                    GlobalClass.DebugData(callFrom + " Error - " + ex.Message);
                Close();
            }
        }

        public void Close()
        {
            try
            {
                rdr.Close();
            }
            catch { }
            try
            {
                if (rdr != null) rdr.Dispose();
                cmd.Dispose();
                cn.Dispose();
            }
            catch { }
        }
    }
}
