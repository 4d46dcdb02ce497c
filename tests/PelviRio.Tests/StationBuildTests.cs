/*
 * Tests two pieces of the station build without showing a window. The relay checksum is called by
 * reflection on a frmMain that was built without running any constructor. Settings loading and log
 * saving run against a SQL Server process whose address, user and password are written straight
 * into the station's GlobalClass fields. The second test saves the registry values it may change
 * and restores them, along with dbConnected and entryId, in a finally block.
 */
extern alias station;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;
using frmMain = station::PelviRio.frmMain;
using GlobalClass = station::QwikAccessEditor.GlobalClass;
using Settings = station::PelviRio.Settings;
using WinRegistry = station::PelviRio.WinRegistry;

namespace PelviRio.Tests
{
    public class StationBuildTests
    {
        [Fact]
        public void RelayPacketChecksumLeavesOutTheMarkerAndWrapsAt256()
        {
            // the station's own method, on a form that is never constructed (no window)
            frmMain form = (frmMain)FormatterServices.GetUninitializedObject(typeof(frmMain));
            // GetUninitializedObject runs no constructor, so the form's finalizer is suppressed to
            // keep it from running on an object that was never set up.
            GC.SuppressFinalize(form);
            MethodInfo sum = typeof(frmMain).GetMethod("RelayCheckSum", BindingFlags.NonPublic | BindingFlags.Instance);
            // The boxed result must be a long to equal 232L. Leaving out 0xFF, 2 + 16 + 5 = 23 and
            // 255 - 23 = 232. In the second packet 255 + 255 + 1 = 511 wraps to 255, which gives
            // the expected 0.
            Assert.Equal(232L, sum.Invoke(form, new object[] { new byte[] { 0xFF, 2, 16, 5, 0, 0, 0, 0 } }));
            Assert.Equal(0L, sum.Invoke(form, new object[] { new byte[] { 0xFF, 255, 255, 1, 0, 0, 0, 0 } }));
        }

        [Fact]
        public void StationTakesItsOnlyEntryAndLogsUnderItWithTheNewLogsId()
        {
            SqlServerProcess sql = new SqlServerProcess("Stand-in2");
            string[] keys = { "sqlServer", "sqlPort", "sqlUID", "sqlPWDq", "entryId" };
            object[] saved = keys.Select(k => WinRegistry.GetRegistryKey(k)).ToArray();
            try
            {
                GlobalClass.sqlServer = "127.0.0.1";
                GlobalClass.sqlPort = sql.Port.ToString();
                GlobalClass.sqlUid = "sa";
                GlobalClass.sqlPwd = "Stand-in2";
                GlobalClass.dbConnected = true;
                WinRegistry.SetRegistryKey("entryId", "3");   // left by a zone that is gone
                Assert.True(GlobalClass.SQLExecute("Insert Into Entries (entryId, entryName) Values (7, 'Lobby')"));

                Settings settings = new Settings();
                settings.LoadSettings();
                // Entry 3 is not in Entries, so LoadSettings takes entry 7 instead and writes 7
                // back to the registry.
                Assert.Equal(7, GlobalClass.entryId);
                Assert.Equal("7", WinRegistry.GetRegistryKey("entryId"));
                Assert.Equal("Lobby", settings.entryName);

                long first = GlobalClass.DBLogSave(12, "Door Release", "Relay 1", "", "");
                long second = GlobalClass.DBLogSave(12, "Package Pickup", "4", "", "");
                Assert.True(first > 0);
                // Consecutive saves get consecutive Logs ids, and the returned id is the one the
                // row is stored under.
                Assert.Equal(first + 1, second);
                using (SqlConnection cn = new station::PelviRio.DatabaseConnection().cn)
                using (SqlCommand cmd = new SqlCommand("Select entryId, residentId, action From Logs Where id = @id", cn))
                {
                    cmd.Parameters.AddWithValue("@id", second);
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        Assert.Equal(7, r.GetInt16(0));
                        Assert.Equal(12L, r.GetInt64(1));
                        Assert.Equal("Package Pickup", r.GetString(2));
                    }
                }
            }
            finally
            {
                // These are static fields, so they are reset here for later tests in the same
                // process.
                GlobalClass.dbConnected = false;
                GlobalClass.entryId = 0;
                for (int i = 0; i < keys.Length; i++)
                {
                    if (saved[i] == null) WinRegistry.DeleteRegistryKey(keys[i], null, null);
                    else WinRegistry.SetRegistryKey(keys[i], saved[i]);
                }
                sql.Dispose();
            }
        }
    }
}
