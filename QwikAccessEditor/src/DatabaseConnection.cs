/*
 * Opens a SQL Server connection when constructed, built from the registry-backed settings in
 * GlobalClass; callers take the cn field.
 */
using System;
using System.Data.SqlClient;

namespace QwikAccessEditor
{
    class DatabaseConnection
    {
        public SqlConnection cn = new SqlConnection();

        public DatabaseConnection()
        {
            try
            {
                GlobalClass.lastDBConnectionError = "";
                // With server "localhost" and port "1433" the data source reads "localhost,1433",
                // and the connect attempt gives up after 10 seconds.
                string connectionString = "Data Source=" + GlobalClass.sqlServer + "," + GlobalClass.sqlPort + ";User ID=" + GlobalClass.sqlUid +
    ";Password=" + GlobalClass.sqlPwd + ";Initial Catalog=" + GlobalClass.sqlDb + ";Connection Timeout=10";
                cn.ConnectionString = connectionString;
                cn.Open();
            }
            catch (Exception ex)
            {
                // On failure cn is left disposed, so commands that callers run on it throw into
                // their own handlers.
                GlobalClass.lastDBConnectionError = ex.Message;
                GlobalClass.Log("DatabaseConnection Error - " + ex.Message);
                if (cn != null)
                    cn.Dispose();
            }
        }
    }
}
