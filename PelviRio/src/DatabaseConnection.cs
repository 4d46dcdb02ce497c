/*
 * Opens a SQL Server connection from the server, port, credentials and database held in
 * GlobalClass, exposing it through cn. The parameterless constructor runs only when the
 * dbConnected flag is set, and it records and logs any failure. The bool constructor always
 * attempts the connection and discards the error.
 */
using System;
using System.Data.SqlClient;

namespace PelviRio {
    class DatabaseConnection {
        public SqlConnection cn = new SqlConnection();

        public DatabaseConnection() {
            // When the flag is false, cn stays unconfigured and closed.
            if (GlobalClass.dbConnected) {
                GlobalClass.lastDBConnectionError = "";
                try {
                    // The server and port are joined with a comma, and connecting gives up after
                    // 10 seconds.
                    string connString = "Data Source=" + GlobalClass.sqlServer + "," + GlobalClass.sqlPort + ";User ID=" + GlobalClass.sqlUid + ";Password=" + GlobalClass.sqlPwd + ";Initial Catalog=" + GlobalClass.sqlDb + ";Connection Timeout=10";
                    cn.ConnectionString = connString;
                    cn.Open();
                }
                catch (Exception ex) {
                    // Cleared just above, so it holds only this attempt's message.
                    GlobalClass.lastDBConnectionError = ex.Message;
                    GlobalClass.Log($"DatabaseConnection Error - {ex.Message}");
                    if (cn != null) {
                        cn.Dispose();
                    }
                }
            }
        }
        public DatabaseConnection(bool testConn) {
            try {
                string connString = "Data Source=" + GlobalClass.sqlServer + "," + GlobalClass.sqlPort + ";User ID=" + GlobalClass.sqlUid + ";Password=" + GlobalClass.sqlPwd + ";Initial Catalog=" + GlobalClass.sqlDb + ";Connect Timeout=10;";
                cn.ConnectionString = connString;
                cn.Open();
            }
            catch {
                if (cn != null) {
                    cn.Dispose();
                }
            }
        }
    }
}
