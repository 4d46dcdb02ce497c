/*
 * Handles messages from STR devices that an editor client may be waiting for, and decides card-tag
 * and keypad-code door access from database rules. It also checks a hardware dongle, runs a
 * nightly database backup with purge and upload, and sends alarm messages to a central station
 * over a serial port. The handlers share service-wide state: clientsList, the four programming
 * flags, strInSearchMode, the serial port spCS, the list strCSTimers, and the fields tmrBackup and
 * fileProgress. Backups form a cycle: SetBackupTimer arms tmrBackup, and BackupTimer re-arms it
 * after each run. Central-station sends are queued and run one at a time under a lock on spCS, and
 * SendCST opens the port when it is needed.
 */
using System;
using System.Collections;
using System.ServiceProcess;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Timers;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Chilkat;
using System.IO.Ports;
using Newtonsoft.Json;
using ValbeVio.JSON;



namespace ValbeVio
{
    public partial class ValbeVio : ServiceBase
    {
        /// <summary>
        /// Forwards a panel button press as "BUTT station,button" to the first logged-in editor
        /// client found in program mode, then ends program mode. If no client is in program mode,
        /// the press is dropped and the flags stay unchanged. The break means only one client
        /// receives it. clientsList is enumerated as a non-generic dictionary, whose order is not
        /// defined, so when several clients qualify the chosen one isn't fixed.
        /// </summary>
        private void PanelButtonReceived(long station, long button)
        {
            try
            {
                //Find editor client in editor mode
                foreach (DictionaryEntry de in clientsList)
                {
                    HandleClient client = (HandleClient)de.Value;
                    if (client.loggedIn && client.editorConn && client.strProgramMode)
                    {
                        // The service-wide programming flags, the client's flag and the client's
                        // programming timer are all cleared together, so the session ends once the
                        // first device message is delivered.
                        strInProgramMode = false;
                        tt33Programming = false;
                        cardAccessProgramming = false;
                        eciProgramming = false;
                        client.strProgramMode = false;
                        client.tmrSTRProg.Enabled = false;
                        client.SendStream("BUTT " + station.ToString() + "," + button.ToString());
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("PanelButtonReceived Error - " + e.Message);
            }
        }

        /// <summary>
        /// Returns the noSTRTest setting from the first Settings row. It returns false when there
        /// is no row, when the value is null, or when the query fails, in which case the error is
        /// logged.
        /// </summary>
        private bool NoSTRTesting()
        {
            bool noTest = false;

            // Connect to database 
            DatabaseConnection dbConn = new DatabaseConnection();

            try
            {
                SqlCommand sqlCmd = new SqlCommand("Select noSTRTest From Settings", dbConn.cn);
                SqlDataReader dr = sqlCmd.ExecuteReader();

                // Read() returning false covers an empty table, and the DBNull check stops
                // Convert.ToBoolean from throwing on a null column.
                if (dr.Read() && dr["noSTRTest"] != DBNull.Value)
                    noTest = Convert.ToBoolean(dr["noSTRTest"]);

                dr.Close();
                dr.Dispose();

                sqlCmd.Dispose();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("NoSTRTesting Error - " + e.Message);
            }
            finally
            {
                // Close and Dispose of DatabaseConnection
                dbConn.cn.Dispose();
            }

            return noTest;
        }

        // Get ID to make sure that database hasn't been restored since last runtime
        private long GetDatabaseID()
        {
            // dbId stays 0 when the query returns no row or throws, so 0 means the ID could not be
            // read.
            long dbId = 0;

            SQLSelect dbQ = new SQLSelect("SELECT DB_ID() AS [Database ID]", "GetDatabaseID");

            try
            {
                if (dbQ.rdr.Read())
                {
                    // DB_ID() with no argument returns the ID of the database the connection is
                    // using. The single column is widened to long.
                    dbId = Convert.ToInt64(dbQ.rdr[0]);
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("GetDatabaseID Error - " + e.Message);
            }

            // Close runs after the catch, so the reader is released whether or not Read threw.
            dbQ.Close();

            return dbId;
        }

        /// <summary>
        /// Builds a six-byte packet for STRSendPacket. Byte 1 selects the command by device type (0
        /// or 3), byte 2 selects the valid or invalid tone for that type, and bytes 3 and 4 carry
        /// the device address. Bytes 0 and 5 are left at zero here.
        /// </summary>
        private void STRSendCardAccessTone(bool valid, long deviceType, long addr1, long addr2)
        {
            byte[] pkt = new byte[6];

            if (deviceType == 0)
            {
                pkt[1] = 0x85;
                if (valid)
                    pkt[2] = 0x00;  // 0, Valid tone
                else
                    pkt[2] = 0x02;  // 2, Invalid tone
            }
            else if (deviceType == 3)
            {
                pkt[1] = 0x86;
                if (valid)
                    pkt[2] = 0x00;  // 0, Valid tone
                else
                    pkt[2] = 0x01;  // 1, Invalid tone
            }

            // Convert.ToByte throws OverflowException for addresses outside 0 to 255. This method
            // has no catch, so that exception reaches the caller.
            pkt[3] = Convert.ToByte(addr1);
            pkt[4] = Convert.ToByte(addr2);

            STRSendPacket(pkt);
        }

        /// <summary>
        /// Reports a card access device's type and address to the editor client in program mode as
        /// "CARD type,addr1,addr2", then ends program mode the same way the button handler does.
        /// </summary>
        private void STRCardAccessDeviceReceived(long deviceType, long addr1, long addr2)
        {
            try
            {
                //Find editor client in editor mode
                foreach (DictionaryEntry de in clientsList)
                {
                    HandleClient client = (HandleClient)de.Value;
                    if (client.loggedIn && client.editorConn && client.strProgramMode)
                    {
                        strInProgramMode = false;
                        tt33Programming = false;
                        cardAccessProgramming = false;
                        eciProgramming = false;
                        client.strProgramMode = false;
                        client.tmrSTRProg.Enabled = false;
                        // The tag handler below uses the same CARD prefix with five values, so a
                        // receiver can tell the two messages apart only by how many fields they
                        // carry.
                        client.SendStream("CARD " + deviceType.ToString() + "," + addr1.ToString() + "," + addr2.ToString());
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("STRCardAccessDeviceReceived Error - " + e.Message);
            }

        }

        /// <summary>
        /// Reports the five address bytes of a scanned tag, in decimal, to the editor client in
        /// program mode, then ends program mode like the button and device handlers do.
        /// </summary>
        private void STRCardAccessTagReceived(long addr1, long addr2, long addr3, long addr4, long addr5)
        {
            try
            {
                //Find editor client in editor mode
                foreach (DictionaryEntry de in clientsList)
                {
                    HandleClient client = (HandleClient)de.Value;
                    if (client.loggedIn && client.editorConn && client.strProgramMode)
                    {
                        strInProgramMode = false;
                        tt33Programming = false;
                        cardAccessProgramming = false;
                        eciProgramming = false;
                        client.strProgramMode = false;
                        client.tmrSTRProg.Enabled = false;
                        client.SendStream("CARD " + addr1.ToString() + "," + addr2.ToString() + "," + addr3.ToString() + "," + addr4.ToString() + "," + addr5.ToString());
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("STRCardAccessTagReceived Error - " + e.Message);
            }
        }

        /// <summary>
        /// Decides whether a tag may open the door served by the reader at eamAddr1/eamAddr2. It
        /// looks up one row joining the tag, its link to a location, and the location itself.
        /// Access needs a row, a tag that is not disabled and a link that is not disabled. After
        /// that come optional date-range, weekday and time-of-day checks, in that order. Door
        /// outputs are filled only when access is allowed, but resId and location are filled
        /// whenever a row is found.
        /// </summary>
        private bool STRCardAccessAllowed(long eamAddr1, long eamAddr2,
            long tagAddr1, long tagAddr2, long tagAddr3, long tagAddr4, long tagAddr5,
            out string doorType, out long strDoorAddr1, out long strDoorAddr2, out int relay, out int doorSeconds, out long resId, out string location, out string tagNumber)
        {
            bool allowed = false;

            // "X" gives uppercase hex with no padding, e.g. 10 gives "A" and 171 gives "AB". The
            // database must store addresses in the same form for the string comparison in the
            // query to match.
            string eam1sHex = eamAddr1.ToString("X");
            string eam2sHex = eamAddr2.ToString("X");

            string tagN1sHex = tagAddr1.ToString("X");
            string tagN2sHex = tagAddr2.ToString("X");
            string tagN3sHex = tagAddr3.ToString("X");
            string tagN4sHex = tagAddr4.ToString("X");
            string tagN5sHex = tagAddr5.ToString("X");

            doorType = "";
            strDoorAddr1 = 0;
            strDoorAddr2 = 0;
            doorSeconds = 0;
            relay = 1;
            resId = 0;
            location = "";
            // tagNumber is built from bytes 2 to 5 before any database work, so the caller gets it
            // even when the lookup fails or finds nothing.
            tagNumber = Convert8HexTo10Digit(tagN2sHex, tagN3sHex, tagN4sHex, tagN5sHex);

            DateTime dtS, dtE;
            // dtNow is today at midnight, so date checks compare whole days. With an end date of
            // midnight on the 10th, the 10th itself still passes, because dtNow equals dtE and is
            // not greater.
            DateTime dtNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            bool dates = false, days = false, times = false;
            DateTime stime, etime;

            // Connect to database 
            DatabaseConnection dbConn = new DatabaseConnection();

            try
            {
                // Only the first row returned is read. The query has no ORDER BY, so if several
                // rows match, which one is used is not determined.
                SqlCommand sqlCmd = new SqlCommand("Select tagDates, tagDays, tagTimes, tagStartDate, tagEndDate, tagStartTime, tagEndTime, tagMon, tagTue, tagWed, tagThr, tagFri, tagSat, tagSun, doorType, strDoorAddr1, strDoorAddr2, relay, doorSeconds, STRCardAccessTags.resId, STRCardAccess.location, STRCardAccessTags.disabled, STRCardAccessTagLocations.enabled From STRCardAccessTags Join STRCardAccessTagLocations On STRCardAccessTags.id = STRCardAccessTagLocations.tagId Join STRCardAccess On STRCardAccessTagLocations.locId = STRCardAccess.id Where STRCardAccessTags.addr2 = @addr2 And STRCardAccessTags.addr3 = @addr3 And STRCardAccessTags.addr4 = @addr4 And STRCardAccessTags.addr5 = @addr5 And STRCardAccess.strAddr1 = @strAddr1 And STRCardAccess.strAddr2 = @strAddr2", dbConn.cn);
                sqlCmd.Parameters.AddWithValue("@addr2", tagN2sHex);
                sqlCmd.Parameters.AddWithValue("@addr3", tagN3sHex);
                sqlCmd.Parameters.AddWithValue("@addr4", tagN4sHex);
                sqlCmd.Parameters.AddWithValue("@addr5", tagN5sHex);
                sqlCmd.Parameters.AddWithValue("@strAddr1", eam1sHex);
                sqlCmd.Parameters.AddWithValue("@strAddr2", eam2sHex);
                SqlDataReader dr = sqlCmd.ExecuteReader();

                if (dr.Read())
                {
                    // Once a row exists, access starts out granted. Each check below runs only
                    // while access is still granted, so no later check can restore access that an
                    // earlier one refused.
                    allowed = true;

                    // A null disabled column counts as not disabled, and a null enabled column
                    // counts as enabled, so nulls in either column admit.
                    if (dr["disabled"] != DBNull.Value && Convert.ToBoolean(dr["disabled"]))
                        allowed = false;

                    if (allowed && dr["enabled"] != DBNull.Value && !Convert.ToBoolean(dr["enabled"]))
                        allowed = false;

                    if (allowed)
                    {
                        if (dr["tagDates"] != DBNull.Value)
                            dates = Convert.ToBoolean(dr["tagDates"]);

                        if (dr["tagDays"] != DBNull.Value)
                            days = Convert.ToBoolean(dr["tagDays"]);

                        if (dr["tagTimes"] != DBNull.Value)
                            times = Convert.ToBoolean(dr["tagTimes"]);
                    }

                    if (dates & allowed)
                    {
                        dtS = Convert.ToDateTime(dr["tagStartDate"]);
                        dtE = Convert.ToDateTime(dr["tagEndDate"]);

                        // Both bounds are inclusive: a tag valid from the 1st to the 10th opens
                        // the door on both of those days.
                        if (dtNow < dtS || dtNow > dtE)
                            allowed = false;
                    }

                    if (days & allowed)
                    {
                        // Exactly one branch matches today, and that weekday column's value
                        // becomes the result directly.
                        if (dtNow.DayOfWeek == DayOfWeek.Monday)
                            allowed = Convert.ToBoolean(dr["tagMon"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Tuesday)
                            allowed = Convert.ToBoolean(dr["tagTue"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Wednesday)
                            allowed = Convert.ToBoolean(dr["tagWed"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Thursday)
                            allowed = Convert.ToBoolean(dr["tagThr"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Friday)
                            allowed = Convert.ToBoolean(dr["tagFri"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Saturday)
                            allowed = Convert.ToBoolean(dr["tagSat"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Sunday)
                            allowed = Convert.ToBoolean(dr["tagSun"]);
                    }

                    if (times & allowed)
                    {
                        stime = Convert.ToDateTime(dr["tagStartTime"]);
                        etime = Convert.ToDateTime(dr["tagEndTime"]);

                        // Move start and end times onto today's date
                        stime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, stime.Hour, stime.Minute, stime.Second);
                        etime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, etime.Hour, etime.Minute, etime.Second);

                        // Both bounds are inclusive to the second. For example, a window of
                        // 08:00:00 to 17:30:00 admits at 17:30:00 but refuses at 17:30:01.
                        if (DateTime.Now < stime || DateTime.Now > etime)
                            allowed = false;
                    }

                    if (allowed)
                    {
                        // When access is refused, the door outputs keep their defaults: an empty
                        // door type, addresses 0, relay 1 and 0 seconds.
                        if (dr["doorType"] != DBNull.Value)
                            doorType = dr["doorType"].ToString();

                        if (dr["strDoorAddr1"] != DBNull.Value)
                        {
                            // Door addresses are stored as hex text and parsed in base 16, e.g.
                            // "1F" gives 31. The eam strings are reused here only as scratch
                            // variables.
                            eam1sHex = dr["strDoorAddr1"].ToString();
                            eam2sHex = dr["strDoorAddr2"].ToString();

                            strDoorAddr1 = Convert.ToInt32(eam1sHex, 16);
                            strDoorAddr2 = Convert.ToInt32(eam2sHex, 16);
                        }

                        if (dr["relay"] != DBNull.Value)
                            relay = Convert.ToInt32(dr["relay"]);

                        if (dr["doorSeconds"] != DBNull.Value)
                            doorSeconds = Convert.ToInt32(dr["doorSeconds"]);
                    }

                    // These two are set outside the allowed block, so a refused attempt still
                    // returns who and where.
                    if (dr["resId"] != DBNull.Value)
                        resId = Convert.ToInt64(dr["resId"]);

                    if (dr["location"] != DBNull.Value)
                        location = dr["location"].ToString();
                }

                dr.Close();
                dr.Dispose();
                sqlCmd.Dispose();
            }
            catch
            {
                // A check that fails, such as a null date or day column, refuses access.
                allowed = false;
            }
            finally
            {
                // Close and Dispose of DatabaseConnection
                dbConn.cn.Dispose();
            }

            return allowed;
        }

        /// <summary>
        /// Decides whether a keypad code entered at the reader comAddr1/comAddr2 opens a door. The
        /// code is rebuilt from five bytes and looked up in TenantAccess by the code alone, with no
        /// reference to the reader, using the same date, weekday and time rules as tags. A second
        /// query then reads the door settings for the reader. That query runs whatever the outcome,
        /// so door details and location come back even on refusal, while resId is set only when
        /// access is allowed.
        /// </summary>
        private bool STRAccessCodeAllowed(long comAddr1, long comAddr2,
            long code1, long code2, long code3, long code4, long code5,
            out string doorType, out long strDoorAddr1, out long strDoorAddr2, out int relay, out int doorSeconds, out long resId, out string location)
        {
            bool allowed = false;

            // Reader addresses use unpadded uppercase hex, the same form as in the card lookup, to
            // match stored strings.
            string com1sHex = comAddr1.ToString("X");
            string com2sHex = comAddr2.ToString("X");

            // "X2" pads each byte to at least two hex digits, so both nibbles can be read, e.g. 3
            // gives "03". Values above 255 produce more digits, and only the first two are
            // examined.
            string n1sHex = code1.ToString("X2");
            string n2sHex = code2.ToString("X2");
            string n3sHex = code3.ToString("X2");
            string n4sHex = code4.ToString("X2");
            string n5sHex = code5.ToString("X2");

            doorType = "";
            strDoorAddr1 = 0;
            strDoorAddr2 = 0;
            doorSeconds = 0;
            relay = 1;
            resId = 0;
            location = "";

            DateTime dtS, dtE;
            DateTime dtNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            bool dates = false, days = false, times = false;
            DateTime stime, etime;

            string code = "";


            // Convert code addrs to 10 digit code
            try 
            {
                // Each keypad byte holds two digits as hex nibbles, and an F nibble is filler that
                // is skipped. For example, bytes 0x12, 0x34, 0x5F, 0xFF, 0xFF give code "12345", and
                // 0x12, 0x03, 0xFF ... give "1203".
                if (n1sHex.Substring(0, 1).ToUpper() != "F")
                    code = code + n1sHex.Substring(0, 1);
                if (n1sHex.Substring(1, 1).ToUpper() != "F")
                    code = code + n1sHex.Substring(1, 1);
                if (n2sHex.Substring(0, 1).ToUpper() != "F")
                    code = code + n2sHex.Substring(0, 1);
                if (n2sHex.Substring(1, 1).ToUpper() != "F")
                    code = code + n2sHex.Substring(1, 1);
                if (n3sHex.Substring(0, 1).ToUpper() != "F")
                    code = code + n3sHex.Substring(0, 1);
                if (n3sHex.Substring(1, 1).ToUpper() != "F")
                    code = code + n3sHex.Substring(1, 1);
                if (n4sHex.Substring(0, 1).ToUpper() != "F")
                    code = code + n4sHex.Substring(0, 1);
                if (n4sHex.Substring(1, 1).ToUpper() != "F")
                    code = code + n4sHex.Substring(1, 1);
                if (n5sHex.Substring(0, 1).ToUpper() != "F")
                    code = code + n5sHex.Substring(0, 1);
                if (n5sHex.Substring(1, 1).ToUpper() != "F")
                    code = code + n5sHex.Substring(1, 1);
            }
            catch { }

            // If the digit loop throws partway through, the digits gathered so far are kept. Only
            // an empty result stops here, refusing access without a database query and leaving
            // every output at its default.
            if (code == "")
                return false;

            // Connect to database 
            DatabaseConnection dbConn = new DatabaseConnection();

            try
            {
                // The code is matched as a string, so "0123" and "123" are different codes. Only
                // the first matching row is used.
                SqlCommand sqlCmd = new SqlCommand("Select codeDates, codeDays, codeTimes, codeStartDate, codeEndDate, codeStartTime, codeEndTime, codeMon, codeTue, codeWed, codeThr, codeFri, codeSat, codeSun, resId From TenantAccess Where code = @code", dbConn.cn);
                sqlCmd.Parameters.AddWithValue("@code", code);
                SqlDataReader dr = sqlCmd.ExecuteReader();

                if (dr.Read())
                {
                    allowed = true;

                    if (dr["codeDates"] != DBNull.Value)
                        dates = Convert.ToBoolean(dr["codeDates"]);

                    if (dr["codeDays"] != DBNull.Value)
                        days = Convert.ToBoolean(dr["codeDays"]);

                    if (dr["codeTimes"] != DBNull.Value)
                        times = Convert.ToBoolean(dr["codeTimes"]);

                    // Start and end dates are inclusive whole days, compared with dtNow at
                    // midnight, as in the card path.
                    if (dates)
                    {
                        dtS = Convert.ToDateTime(dr["codeStartDate"]);
                        dtE = Convert.ToDateTime(dr["codeEndDate"]);

                        if (dtNow < dtS || dtNow > dtE)
                            allowed = false;
                    }

                    if (days & allowed)
                    {
                        if (dtNow.DayOfWeek == DayOfWeek.Monday)
                            allowed = Convert.ToBoolean(dr["codeMon"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Tuesday)
                            allowed = Convert.ToBoolean(dr["codeTue"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Wednesday)
                            allowed = Convert.ToBoolean(dr["codeWed"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Thursday)
                            allowed = Convert.ToBoolean(dr["codeThr"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Friday)
                            allowed = Convert.ToBoolean(dr["codeFri"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Saturday)
                            allowed = Convert.ToBoolean(dr["codeSat"]);
                        else if (dtNow.DayOfWeek == DayOfWeek.Sunday)
                            allowed = Convert.ToBoolean(dr["codeSun"]);
                    }

                    if (times & allowed)
                    {
                        stime = Convert.ToDateTime(dr["codeStartTime"]);
                        etime = Convert.ToDateTime(dr["codeEndTime"]);

                        // Move start and end times onto today's date
                        stime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, stime.Hour, stime.Minute, stime.Second);
                        etime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, etime.Hour, etime.Minute, etime.Second);

                        // Both times are inclusive to the second on today's date, e.g. 08:00:00 to
                        // 17:30:00 admits at 17:30:00.
                        if (DateTime.Now < stime || DateTime.Now > etime)
                            allowed = false;
                    }

                    // Unlike the card check, resId is returned only when the code is allowed.
                    if (allowed)
                    {
                        if (dr["resId"] != DBNull.Value)
                            resId = Convert.ToInt64(dr["resId"]);
                    }


                }
                // The first reader is closed before the second query because one connection can
                // have only a single open reader unless multiple active result sets are enabled.
                dr.Close();


                // This query runs even when no code matched or the code was refused. Only the
                // first row for the reader is used.
                sqlCmd = new SqlCommand("Select doorType, strDoorAddr1, strDoorAddr2, relay, doorSeconds, location From STRCardAccess Where strAddr1 = @strAddr1 And strAddr2 = @strAddr2", dbConn.cn);
                sqlCmd.Parameters.AddWithValue("@strAddr1", com1sHex);
                sqlCmd.Parameters.AddWithValue("@strAddr2", com2sHex);
                dr = sqlCmd.ExecuteReader();

                if (dr.Read())
                {
                    if (dr["doorType"] != DBNull.Value)
                        doorType = dr["doorType"].ToString();

                    if (dr["strDoorAddr1"] != DBNull.Value)
                    {
                        // n1sHex and n2sHex are reused as scratch for the stored hex door
                        // addresses, which are parsed in base 16.
                        n1sHex = dr["strDoorAddr1"].ToString();
                        n2sHex = dr["strDoorAddr2"].ToString();

                        strDoorAddr1 = Convert.ToInt32(n1sHex, 16);
                        strDoorAddr2 = Convert.ToInt32(n2sHex, 16);
                    }

                    if (dr["relay"] != DBNull.Value)
                        relay = Convert.ToInt32(dr["relay"]);

                    if (dr["doorSeconds"] != DBNull.Value)
                        doorSeconds = Convert.ToInt32(dr["doorSeconds"]);

                    if (dr["location"] != DBNull.Value)
                        location = dr["location"].ToString();
                }

                dr.Close();
                dr.Dispose();
                sqlCmd.Dispose();
            }
            catch
            {
                // A check that fails, such as a null date or day column, refuses access.
                allowed = false;
            }
            finally
            {
                // Close and Dispose of DatabaseConnection
                dbConn.cn.Dispose();
            }

            return allowed;
        }

        /// <summary>
        /// Builds a door-release packet: byte 2 holds the open time in seconds, with the high bit
        /// added for any relay other than 1. For example, 5 seconds gives 5 on relay 1 and 133 on
        /// relay 2.
        /// </summary>
        private void STRSendDoorRelease_SM333(long addr1, long addr2, int relay, int seconds)
        {
            try
            {
                byte[] pkt = new byte[6];

                pkt[1] = 0x84;


                // seconds must fit 0 to 255 for relay 1 and 0 to 127 for other relays. Otherwise
                // Convert.ToByte throws, the error is logged and no packet is sent.
                if (relay == 1)
                    pkt[2] = Convert.ToByte(seconds);
                else
                    pkt[2] = Convert.ToByte(seconds + 128);

                pkt[3] = Convert.ToByte(addr1);
                pkt[4] = Convert.ToByte(addr2);

                STRSendPacket(pkt);
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("STRSendDoorRelease_SM333 Error - " + e.Message);
            }
        }

        /// <summary>
        /// Forwards a tag read in search mode as "SERC a,b,c,d,e" to the editor client whose cIndex
        /// equals strInSearchMode. Unlike the program-mode handlers it clears no flags, so every
        /// tag read during a search is forwarded.
        /// </summary>
        private void STRCardAccessTagSearch(long addr1, long addr2, long addr3, long addr4, long addr5)
        {
            try
            {
                //Find editor client in editor mode
                foreach (DictionaryEntry de in clientsList)
                {
                    HandleClient client = (HandleClient)de.Value;
                    if (client.loggedIn && client.editorConn && strInSearchMode == client.cIndex)
                    {
                        client.SendStream("SERC " + addr1.ToString() + "," + addr2.ToString() + "," + addr3.ToString() + "," + addr4.ToString() + "," + addr5.ToString());
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("STRCardAccessTagSearch Error - " + e.Message);
            }
        }

    #region DongleManagement

        /// <summary>
        /// The status code returned by CheckForDongle is discarded here, because CheckForDongle
        /// already writes it to the database.
        /// </summary>
        private void DongleTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            CheckForDongle();
        }

        /// <summary>
        /// Returns 0 when the dongle is absent or the read fails, 1 when either register holds its
        /// expected value, and 2 when the dongle is present but neither register matches.
        /// </summary>
        int CheckForDongle() {

            int retVal = 0;
            try
            {
                if (KeyLok.IsPresent())
                {
                    KeyLok.AuthorizeRead();
                    int val1 = KeyLok.ReadRegister(dongleMemAdd1);
                    int val2 = KeyLok.ReadRegister(dongleMemAdd2);

                    if (val1 == dongleValue1  || val2 == dongleValue2)
                        retVal = 1;
                    else
                        retVal = 2;
                }
            }
            catch (Exception e) 
            {
                GlobalClass.DebugData("CheckForDongle Error - " + e.Message);
            }

            // This write runs after the try even when the check threw, so every call records its
            // result, and a failed check records 0.
            GlobalClass.SQLExecute("Update Settings Set dongleStatus = " + retVal.ToString());

            return retVal;
        }

        // Check and see if AE5 dongle is present
        private bool AE5DongleExists()
        {
            // Unlike CheckForDongle, this reads only the first register and writes nothing to the
            // database. It returns false when the dongle is absent, the value differs, or the read
            // throws.
            bool retVal = false;

            try
            {
                if (KeyLok.IsPresent())
                {
                    KeyLok.AuthorizeRead();
                    int val1 = KeyLok.ReadRegister(dongleMemAdd1);

                    if (val1 == dongleValue1)
                        retVal = true;
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("AE5DongleExists Error - " + e.Message);
            }

            return retVal;
        }

    #endregion

    #region BackupManagement

        /// <summary>
        /// Arms tmrBackup for the next 03:30 local time. For example, at 14:00 the interval is 13.5
        /// hours, and at 03:29 it is one minute. From 03:30 onwards the same day, the target moves
        /// to tomorrow.
        /// </summary>
        private void SetBackupTimer()
        {
            int backupHour = 3;
            int backupMin = 30;
           
            DateTime dtNow = DateTime.Now;
            DateTime dtBackup = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, backupHour, backupMin, 0);

            // Only hours and minutes are compared, so at 03:30:40 the target is 03:30 tomorrow
            // rather than 03:30 today, which has already passed.
            if (dtNow.Hour > backupHour || (dtNow.Hour == backupHour && dtNow.Minute >= backupMin))
                dtBackup = dtBackup.AddDays(1);
            
            TimeSpan ts = dtBackup - dtNow;

            tmrBackup.Interval = ts.TotalMilliseconds;
            tmrBackup.Enabled = true;
        }

        // Timer callback for backup
        private void BackupTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            // Disabling the timer first keeps it from elapsing again while the backup runs.
            // SetBackupTimer sets a fresh interval and re-enables it at the end.
            tmrBackup.Enabled = false;
            string fileName = RunBackup();
            // Purging and uploading happen only after a successful backup. The upload is queued to
            // another thread, so rescheduling does not wait for the transfer.
            if (fileName != "")
            {
                PurgeOldBackups();
                UploadBackupFile(fileName);
            }

            // Set timer for next backup
            SetBackupTimer();
        }

        /// <summary>
        /// Runs a full database backup into appDataPath and returns the file's full path, or "" if
        /// the SQL command reports failure.
        /// </summary>
        private string RunBackup()
        {
            string retVal = "";
            string strDBName = "PelviRio";
            DateTime dt = DateTime.Now;

            // The name is PelviRio followed by eight date digits. PurgeOldBackups reads the date
            // back from index 8, so both must change together. appDataPath must end with a path
            // separator.
            string strFileName = strDBName + dt.ToString("yyyyMMdd") + ".bak";
            string strTFile = GlobalClass.appDataPath + strFileName;

            // NOINIT appends to an existing file, so a second backup on the same day adds another
            // backup set to the same file instead of overwriting it. STATS = 10 makes SQL Server
            // report progress every 10 percent.
            string strSQL =
                "BACKUP DATABASE [" + strDBName + "] " +
                "TO DISK = N'" + strTFile + "' " +
                "WITH NOFORMAT, NOINIT, " +
                "NAME = N'" + strDBName + " Full Database Backup " + dt.ToString("yyyy-MM-dd") + "', " +
                "SKIP, NOREWIND, NOUNLOAD, STATS = 10";

            GlobalClass.DebugData("Database Backup Started");

            if (GlobalClass.SQLExecute(strSQL, 1200))
            {
                retVal = strTFile;
                GlobalClass.DebugData("Database Backup Complete '" + strTFile + "'");
            }
            else
            {
                GlobalClass.DebugData("Database Backup Error");
            }

            return retVal;
        }

        /// <summary>
        /// Deletes backup files whose name date is more than 30 days before now. For example, at
        /// the 03:30 run, a file dated exactly 30 days earlier is 30 days and 3.5 hours old, which
        /// is over 30, so it is deleted.
        /// </summary>
        private void PurgeOldBackups()
        {
            try 
            {
                DirectoryInfo folder = new DirectoryInfo(GlobalClass.appDataPath);

                foreach (FileInfo file in folder.GetFiles("PelviRio*.bak"))
                {
                    // Each file has its own try, so one badly named file does not stop the rest
                    // from being checked.
                    try
                    {
                        // "PelviRio" is eight characters, so the date starts at index 8. A name
                        // that doesn't fit throws, is logged, and the file is kept.
                        string fileDate = file.Name.Substring(8, 8);
                        DateTime dt = new DateTime(Convert.ToInt32(fileDate.Substring(0, 4)), Convert.ToInt32(fileDate.Substring(4, 2)), Convert.ToInt32(fileDate.Substring(6, 2)));

                        if ((DateTime.Now - dt).TotalDays > 30)
                        {
                            // KillFile logs its own errors and does not rethrow, so the "Purged"
                            // line is written even when the delete failed.
                            KillFile(file.FullName);
                            GlobalClass.DebugData("Database Backup Purged '" + file.FullName + "'");
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalClass.DebugData("PurgeOldBackups Error(1) - " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("PurgeOldBackups Error(2) - " + e.Message);
            }
        }

        /// <summary>
        /// Returns at once; the upload is started on a thread-pool thread.
        /// </summary>
        private void UploadBackupFile(string backupFile)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                UploadBackupFileT(backupFile);
            });
        }

        /// <summary>
        /// Starts an asynchronous POST of the backup file to the API's upload endpoint, tagged with
        /// instId. Progress and the result arrive through the two handlers wired up below.
        /// fileProgress is reset so progress logging starts from zero for this file. Errors raised
        /// while starting are logged here, and transfer errors reach the completion handler.
        /// </summary>
        private void UploadBackupFileT(string backupFile)
        {
            GlobalClass.DebugData("Backup Upload Started '" + backupFile + "'");
            fileProgress = 0;

            try
            {
                // Prepare web request
                WebClient wcUpload = new WebClient();
                Uri address = new Uri(GlobalClass.apiUrl + "backupUpload.php?instId=" + instId.ToString());

                wcUpload.UploadProgressChanged += new UploadProgressChangedEventHandler(wcUpload_ProgressChanged);
                wcUpload.UploadFileCompleted += new UploadFileCompletedEventHandler(wcUpload_UploadFileCompleted);
                wcUpload.Headers.Add("Content-Type", "binary/octet-stream");

                // UploadFileAsync returns once the transfer has started, so this method ends
                // before the upload completes.
                wcUpload.UploadFileAsync(address, "POST", backupFile); 
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("UploadBackupFileT Error - " + e.Message);
            }

            return;
        }

        void wcUpload_ProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {
                // pct runs from 0 to 100 as bytes are sent.
                double pct = (double)e.BytesSent / (double)e.TotalBytesToSend * 100;

                // Logs in steps of at least five points above the last logged value, plus the
                // final 100 percent. Starting from 0, 4.9 is not logged, 5.2 is logged and becomes
                // the new baseline, and the next log needs 10.2 or more.
                if (pct >= fileProgress + 5 || pct == 100)
                {
                    fileProgress = pct;
                    GlobalClass.DebugData("Backup Upload Progress " + pct.ToString("0.0") + "% (" + e.BytesSent.ToString() + " of " + e.TotalBytesToSend.ToString() + ")");
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("wcUpload_ProgressChanged Error - " + ex.Message);
            }
        }

        void wcUpload_UploadFileCompleted(object sender, System.Net.UploadFileCompletedEventArgs e)
        {
            try
            {
                // When Error is set, reading e.Result would throw, so the reply is only read on
                // the branch where no transfer error occurred.
                if (e.Error != null)
                {
                    GlobalClass.DebugData("wcUpload_UploadFileCompleted Transfer Error - " + e.Error.Message);
                }
                else
                {
                    // Deserialize
                    string sResult = Encoding.UTF8.GetString(e.Result);

                    // The server reply is JSON carrying status and message. Any status other than
                    // "OK" is logged together with the server's message.
                    Status status = JsonConvert.DeserializeObject<Status>(sResult);

                    if (status.status == "OK")
                        GlobalClass.DebugData("Backup Upload Complete");
                    else
                        GlobalClass.DebugData("wcUpload_UploadFileCompleted Server Error - " + status.message);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("wcUpload_UploadFileCompleted Error - " + ex.Message);
            }

            return;
        }


    #endregion

        /// <summary>
        /// Deletes a file, logging any failure instead of throwing.
        /// </summary>
        public void KillFile(string filename)
        {
            try
            {
                File.Delete(filename);
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("KillFile Error - " + e.Message);
            }
        }

        /// <summary>
        /// Turns four hex byte strings into a decimal string of ten digits. Each string is
        /// left-padded to two characters, and each of the eight hex digits becomes a four-character
        /// binary string. These are joined into 32 bits, parsed in base 2 and written in decimal.
        /// The largest 32-bit value, 4294967295, has ten digits, so the padding always yields
        /// exactly ten. Strings longer than two characters use only their first two, and any parse
        /// failure returns "".
        /// </summary>
        public string Convert8HexTo10Digit(string hex2, string hex3, string hex4, string hex5)
        {
            string val10 = "";

            try
            {
                while (hex2.Length < 2)
                    hex2 = "0" + hex2;

                while (hex3.Length < 2)
                    hex3 = "0" + hex3;

                while (hex4.Length < 2)
                    hex4 = "0" + hex4;

                while (hex5.Length < 2)
                    hex5 = "0" + hex5;

                int sn2a = Convert.ToInt32(hex2.Substring(0, 1), 16);
                int sn2b = Convert.ToInt32(hex2.Substring(1, 1), 16);

                int sn3a = Convert.ToInt32(hex3.Substring(0, 1), 16);
                int sn3b = Convert.ToInt32(hex3.Substring(1, 1), 16);

                int sn4a = Convert.ToInt32(hex4.Substring(0, 1), 16);
                int sn4b = Convert.ToInt32(hex4.Substring(1, 1), 16);

                int sn5a = Convert.ToInt32(hex5.Substring(0, 1), 16);
                int sn5b = Convert.ToInt32(hex5.Substring(1, 1), 16);

                string tmp1 = ConvertToBinaryString(sn2a, 4);
                string tmp2 = ConvertToBinaryString(sn2b, 4);

                string tmp3 = ConvertToBinaryString(sn3a, 4);
                string tmp4 = ConvertToBinaryString(sn3b, 4);

                string tmp5 = ConvertToBinaryString(sn4a, 4);
                string tmp6 = ConvertToBinaryString(sn4b, 4);

                string tmp7 = ConvertToBinaryString(sn5a, 4);
                string tmp8 = ConvertToBinaryString(sn5b, 4);

                // Int64 is used so that a 32-bit pattern with its top bit set still parses as a
                // positive value.
                val10 = Convert.ToInt64(tmp1 + tmp2 + tmp3 + tmp4 + tmp5 + tmp6 + tmp7 + tmp8, 2).ToString();

                while (val10.Length < 10)
                    val10 = "0" + val10;
            }
            catch { }

            return val10;
        }

        /// <summary>
        /// Returns a string of exactly length characters, initialised to '0'. Each pass writes the
        /// lowest remaining bit of x into the next slot, starting at index 0. x must fit in length
        /// bits, or the index runs past the end and throws. Nibbles 0 to 15 with length 4 always
        /// fit.
        /// </summary>
        string ConvertToBinaryString(int x, int length)
        {
            char[] bits = new char[length];
            int index = 0;

            // Initialize char array to all '0'
            for (int i = 0; i < bits.Length; i++)
                bits[i] = '0';

            for (; x != 0; x >>= 1)
            {
                bits[index++] = ((x & 0x1) == 0x1) ? '1' : '0';
            }

            return new string(bits);
        }

    #region CentralStation

        /// <summary>
        /// Reads the named column from the first Settings row as a byte. It returns -1 when there
        /// is no row, the value is null, the column is not a tinyint, or the query fails, and the
        /// error is not logged. field is placed directly into the SQL text, so it must be a column
        /// name.
        /// </summary>
        private int CSGetCommPort(string field)
        {
            int commPort = -1;

            // Connect to database 
            DatabaseConnection dbConn = new DatabaseConnection();

            try
            {
                SqlCommand sqlCmd = new SqlCommand("Select " + field + " From Settings", dbConn.cn);
                SqlDataReader dr = sqlCmd.ExecuteReader();

                if (dr.Read())
                    commPort = dr.GetByte(0);

                dr.Close();
                dr.Dispose();
                sqlCmd.Dispose();
            }
            catch
            {
            }
            finally
            {
                // Close and Dispose of DatabaseConnection
                dbConn.cn.Dispose();
            }

            return commPort;
        }

        /// <summary>
        /// Opens the central-station port only when it is closed; once open, the port and its type
        /// persist across sends. csCommPort takes priority and marks the type SDACT; otherwise
        /// ap15CommPort marks it AP15. The port is opened as "COM" plus the number, e.g. 3 gives
        /// COM3. If opening fails, the port is closed and the type cleared, so SendCST logs instead
        /// of sending.
        /// </summary>
        private void CSOpenCommPort()
        {
            try
            {
                if (!spCS.IsOpen)
                {
                    int commPort = CSGetCommPort("csCommPort");
                    if (commPort > 0) // SD ACT
                        centralStationType = "SDACT";

                    // The AP15 setting is consulted only when csCommPort gave 0 or -1.
                    if (commPort <= 0)
                    {
                        commPort = CSGetCommPort("ap15CommPort");
                        if (commPort > 0)
                            centralStationType = "AP15";
                    }

                    if (commPort > 0)
                    {
                        spCS.PortName = "COM" + commPort.ToString();  
                        spCS.Open();
                    }
                    else
                    {
                        GlobalClass.DebugData("CSOpenCommPort() - No comm port settings - commPort=" + commPort.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("CSOpenCommPort() - Error:" + e.Message);
                CSCloseCommPort();
                centralStationType = "";
            }
        }

        private void CSCloseCommPort()
        {
            try
            {
                if (spCS.IsOpen)
                    spCS.Close();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("CSCloseCommPort() - Error:" + e.Message);
            }
        }

        public void SendCS(string suite, string zone)
        {
            try
            {
                // Queued so callers don't wait on serial I/O, one send at a time on the shared port.
                // This catch covers only the queuing; SendCST catches its own errors.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    lock (spCS) SendCST(suite, zone);
                });
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("SendCS() - Error:" + e.Message);
            }
        }

        /// <summary>
        /// Runs on a pool thread under the lock on spCS taken in SendCS, so writes from separate
        /// alarms do not interleave. The message format depends on centralStationType, which
        /// CSOpenCommPort sets.
        /// </summary>
        private void SendCST(string suite, string zone)
        {
            try
            {
                CSOpenCommPort();

                if (spCS.IsOpen)
                {
                    string cr = Convert.ToChar(13).ToString();

                    if (centralStationType == "SDACT")
                    {
                        // An empty zone repeats the suite. For example, suite "101" with zone ""
                        // sends "101", CR, "Zone #101", CR.
                        if (zone == "")
                            zone = suite;

                        string strSend = suite + cr + "Zone #" + zone + cr;

                        spCS.Write(strSend);
                    }
                    else if (centralStationType == "AP15")
                    {
                        // An AP15 send is three writes: "D" plus the phone number and CR, then "S"
                        // plus the suite left-justified in 15 characters and CR, then "G". For
                        // example, suite "101" becomes "S101" followed by 12 spaces. Longer suites
                        // are not cut, and nothing is sent when the number is empty.
                        string ap15Num = AP15_GetPhoneNumber();

                        if (ap15Num != "")
                        {
                            string strSend = "D" + ap15Num + cr;

                            spCS.Write(strSend);

                            strSend = "S" + string.Format("{0,-15}", suite) + cr;
                            spCS.Write(strSend);

                            strSend = "G";

                            spCS.Write(strSend);
                        }
                    }
                    else
                    {
                        GlobalClass.DebugData("SendCST() - centralStationType = " + centralStationType);
                    }
                }
                else
                {
                    GlobalClass.DebugData("SendCST() - Comm port is not open!");
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("SendCST() - Error:" + e.Message);
            }
       }

        /// <summary>
        /// Fires when a delayed central-station report was not cancelled in time. It stops the
        /// timer, sends the report with 0 as the third argument, then removes the timer from
        /// strCSTimers and disposes it, so each timer reports at most once.
        /// </summary>
        private void STRCSTimer_Tick(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                STRCSTimer timer = (STRCSTimer)source;
                timer.Enabled = false;

                STRSendCS(timer.inputNum, timer.resId, 0);

                strCSTimers.Remove(timer);
                timer.Dispose();
            }
            catch (Exception er)
            {
                GlobalClass.DebugData("STRCSTimer_Tick Error - " + er.Message);
            }
        }

        /// <summary>
        /// Looks up the resident for the device address and cancels the first pending delayed
        /// report with the same resident and input number. It returns true only when such a timer
        /// was found, stopped, removed and disposed, and false when none matched or the lookup
        /// threw.
        /// </summary>
        private bool STRCheckForCSTimer(long addr1, long addr2, long inputNum)
        {
            bool tmrFound = false;

            long resId = STRGetResidentID(addr1, addr2);

            try 
            {
                STRCSTimer timer = strCSTimers.Find(
                    delegate(STRCSTimer t)
                    {
                        return t.resId == resId && t.inputNum == inputNum;
                    }
                );

                if (timer != null)
                {
                    timer.Enabled = false;
                    strCSTimers.Remove(timer);
                    timer.Dispose();
                    tmrFound = true;
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("STRCheckForCSTimer Error - " + e.Message);
            }

            return tmrFound;
        }

        #endregion

    }
}
