/*
 * Runs a query on a connection the caller supplies and exposes the reader as rdr; Close frees the
 * reader and command but leaves the connection open for the caller to reuse or dispose.
 */
using System;
using System.Data.SqlClient;

namespace QwikAccessEditor
{
    class SQLSelectCN
    {
        SqlCommand cmd;
        public SqlDataReader rdr;

        public SQLSelectCN(SqlConnection cn, string sqlstr, string callFrom)
        {
            try
            {
                cmd = new SqlCommand(sqlstr, cn);
                rdr = cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                if (callFrom != null)
                    GlobalClass.Log("SQLSelect - " + callFrom + " Error - " + ex.Message);
                this.Close();
            }
        }

        public void Close()
        {
            try
            {
                // If the query failed, rdr is null and the empty catch absorbs the resulting
                // exception.
                rdr.Close();
            }
            catch { }
            try
            {
                rdr?.Dispose();
                cmd.Dispose();
            }
            catch { }
        }
    }
}
