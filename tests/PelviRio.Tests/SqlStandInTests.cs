/*
 * Runs the hub's database code against a SQL Server process that the SqlStandIn fixture starts on
 * a loopback port with the base schema loaded. The fixture saves the hub's connection registry
 * values and databaseID, points them at that process, and restores them in Dispose, where it also
 * deletes the upgrade flags named after the port. xUnit builds one fixture for the class, so all
 * three tests share one database and see each other's rows. The tests cover the upgrade steps,
 * bit, date, concatenation and Top queries, large binary values, and how failures surface.
 */
extern alias hub;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using DatabaseConnection = hub::ValbeVio.DatabaseConnection;
using DBUpgrade = hub::ValbeVio.DBUpgrade;
using GlobalClass = hub::ValbeVio.GlobalClass;
using SQLSelect = hub::ValbeVio.SQLSelect;
using WinRegistry = hub::ValbeVio.WinRegistry;

namespace PelviRio.Tests
{
    public class SqlStandInTests : IClassFixture<SqlStandIn>
    {
        [Fact]
        public void HubUpgradeStepsCreateTheirTablesOnTheBaseSchema()
        {
            // Called in the same order as the fixture's Steps list, whose names also form the
            // upgrade flags that Dispose deletes.
            DBUpgrade.CheckForLanguagesTable();
            DBUpgrade.CheckForV250FieldAdditions();
            DBUpgrade.CheckForV300FieldAdditions();
            DBUpgrade.CheckForV400FieldAdditions();
            DBUpgrade.CheckForV500FieldAdditions();

            // 10 base tables (PelviRio.sql) and the 32 others that DBUpgrade creates
            SQLSelect q = new SQLSelect("Select Count(*) From sysobjects Where type = 'U'");
            Assert.True(q.rdr.Read());
            Assert.Equal(42, q.rdr.GetInt32(0));
            q.Close();
            // One of the steps adds a CSZONE column to names; a count of 1 shows it exists exactly
            // once.
            q = new SQLSelect("Select Count(*) From INFORMATION_SCHEMA.COLUMNS Where COLUMN_NAME = 'CSZONE' And TABLE_NAME = 'names'");
            Assert.True(q.rdr.Read());
            Assert.Equal(1, q.rdr.GetInt32(0));
            q.Close();
        }

        [Fact]
        public void HubSqlKeepsBitsDatesConcatenationTopAndBlobs()
        {
            Assert.True(GlobalClass.SQLExecute("Insert Into Names (firstName, suite, priority) Values ('Ann', '12B', 'True')"));
            Assert.True(GlobalClass.SQLExecute("Insert Into Names (firstName, suite, priority) Values ('Bob', '14', 'False')"));
            // 'True' and 'False' are stored as bit values. Only the first row has priority set, so
            // Top 1 returns it despite the descending order, with its name and suite joined by a
            // space.
            SQLSelect q = new SQLSelect("Select Top 1 firstName + ' ' + suite, priority From Names Where priority = 'True' Order By ID Desc");
            Assert.True(q.rdr.Read());
            Assert.Equal("Ann 12B", q.rdr.GetString(0));
            Assert.True(q.rdr.GetBoolean(1));
            Assert.False(q.rdr.Read());
            q.Close();

            // 70000 bytes, each i * 7 wrapped to a byte (i = 37 gives 259, stored as 3). That is
            // more than one 8192-byte read can take.
            byte[] photo = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            SqlConnection cn = new DatabaseConnection().cn;
            // SCOPE_IDENTITY returns a numeric value that ExecuteScalar would hand back as
            // decimal; the cast to bigint is what lets the unboxing to long below work.
            SqlCommand cmd = new SqlCommand("Insert Into Logs (entryId, aDateTime, action, photo) Values (@entryId, GetDate(), @action, @photo); Select Cast(SCOPE_IDENTITY() As bigint);", cn);
            cmd.Parameters.AddWithValue("@entryId", (short)3);
            cmd.Parameters.AddWithValue("@action", "Photo");
            cmd.Parameters.AddWithValue("@photo", photo);
            long id = (long)cmd.ExecuteScalar();
            Assert.True(id > 0);

            // The row must also pass a comparison of aDateTime against a text date one hour back,
            // formatted by the current culture's ToString.
            cmd = new SqlCommand("Select entryId, aDateTime, photo From Logs Where id = @id And aDateTime > '" + DateTime.Now.AddHours(-1).ToString() + "'", cn);
            cmd.Parameters.AddWithValue("@id", id);
            // SequentialAccess requires the columns to be read in order and lets GetBytes stream
            // the photo in pieces.
            using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
            {
                Assert.True(r.Read());
                Assert.Equal(3, r.GetInt16(0));
                Assert.True((DateTime.Now - r.GetDateTime(1)).Duration() < TimeSpan.FromMinutes(5));
                byte[] back = new byte[photo.Length];
                // Each read takes at most 8192 bytes from offset got. 70000 bytes take eight full
                // reads and one of 4464, after which GetBytes returns 0 and the loop ends.
                long got = 0, n;
                while ((n = r.GetBytes(2, got, back, (int)got, Math.Min(8192, back.Length - (int)got))) > 0) got += n;
                Assert.Equal(photo, back);
            }
            cn.Dispose();
        }

        [Fact]
        public void FailingStatementRaisesSqlExceptionAndSQLExecuteReportsFalse()
        {
            // SQLExecute reports the failure as false instead of throwing.
            Assert.False(GlobalClass.SQLExecute("Update NoSuchTable Set x = 1"));
            SqlConnection cn = new DatabaseConnection().cn;
            SqlException e = Assert.Throws<SqlException>(() => new SqlCommand("Select noSuchColumn From Names", cn).ExecuteScalar());
            // 207 is SQL Server's error number for an invalid column name.
            Assert.Equal(207, e.Number);
            cn.Dispose();
        }
    }

    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port with the base schema
    /// loaded, and points the hub's registry values at it while the tests run.
    /// </summary>
    public sealed class SqlStandIn : IDisposable
    {
        const string Password = "Stand-in1";
        static readonly string[] Keys = { "sqlServer", "sqlPort", "sqlUID", "sqlPWDq" };
        static readonly string[] Steps = { "CheckForLanguagesTable", "CheckForV250FieldAdditions", "CheckForV300FieldAdditions", "CheckForV400FieldAdditions", "CheckForV500FieldAdditions" };
        /// <summary>
        /// Registry values found before the run, index for index with Keys; null means the key was
        /// absent.
        /// </summary>
        readonly object[] saved = new object[Keys.Length];
        /// <summary>
        /// Read when the fixture is built, before the constructor body changes databaseID.
        /// </summary>
        readonly long savedDatabaseId = GlobalClass.databaseID;
        readonly SqlServerProcess sql = new SqlServerProcess(Password);

        public SqlStandIn()
        {
            int port = sql.Port;
            for (int i = 0; i < Keys.Length; i++) saved[i] = WinRegistry.GetRegistryKey(Keys[i]);
            WinRegistry.SetRegistryKey("sqlServer", "127.0.0.1");
            WinRegistry.SetRegistryKey("sqlPort", port.ToString());
            WinRegistry.SetRegistryKey("sqlUID", "sa");
            // The hub reads the password in the form SQLEncrypt produces, not as plain text.
            WinRegistry.SetRegistryKey("sqlPWDq", GlobalClass.SQLEncrypt(Password));
            // the upgrade flags of this run are named after it, apart from a real hub's flags
            GlobalClass.databaseID = port;
        }

        public void Dispose()
        {
            // Each flag is named step-server-port. sql.Port is read here, before sql is disposed
            // at the end of Dispose.
            foreach (string step in Steps) WinRegistry.DeleteRegistryKey(step + "-127.0.0.1-" + sql.Port, null, null);
            for (int i = 0; i < Keys.Length; i++)
            {
                // A key that was absent is deleted rather than written back as null.
                if (saved[i] == null) WinRegistry.DeleteRegistryKey(Keys[i], null, null);
                else WinRegistry.SetRegistryKey(Keys[i], saved[i]);
            }
            GlobalClass.databaseID = savedDatabaseId;
            sql.Dispose();
        }
    }
}
