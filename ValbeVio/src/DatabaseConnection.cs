/*
 * Builds a SQL Server connection string from GlobalClass settings and opens the connection in the
 * constructor, exposing it through the public cn field.
 */
using System.Data.SqlClient;

namespace ValbeVio
{
    class DatabaseConnection
    {
        public SqlConnection cn = new SqlConnection();
        public DatabaseConnection()
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = GlobalClass.sqlServer + "," + GlobalClass.sqlPort;
                builder.UserID = GlobalClass.sqlUid;
                builder.Password = GlobalClass.sqlPwd;
                builder.InitialCatalog = GlobalClass.sqlDb;
                cn.ConnectionString = builder.ConnectionString;
                cn.Open();
            }
            catch
            {
                // Failures are not rethrown; cn is disposed instead, so callers should check
                // cn.State before using it.
                if (cn != null)
                {
                    cn.Dispose();
                }
            }
        }
    }
}
