/*
 * Holds shared state and static helpers for the editor: SQL settings read from the registry with
 * fallbacks, database helpers, background file logging and HTTP form requests. Each database
 * helper opens a fresh connection through DatabaseConnection and disposes it when done, unless the
 * caller passes one in. Saving a log entry inserts a Logs row, stores any image files on it by id
 * and deletes them, then queues the row in UpdateQueue. Most failures are caught and either logged
 * or ignored, and the method then returns a default such as false, 0 or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Threading;

namespace QwikAccessEditor
{
    class GlobalClass
    {
        /// <summary>
        /// Written into every Logs row that DBLogSave inserts, and echoed in its error log.
        /// </summary>
        public static int entryId = 0;
        public static Int64 databaseID = 0;
        private static readonly string m_registryLoc = "Software\\Brightline Systems\\PelviRio";
        private static readonly string m_sqlDb = "PelviRio";
        public static int maxDemoStartups = 200;
        public static int demoLengthMinutes = 30;
        public static string defaultSQLPort = "1433";
        public static string defaultSQLUID = "sa";
        public static string defaultSQLServer = "localhost";
        public static string lastDBConnectionError = "";
        public static char sepChar = Convert.ToChar(0);
        public static int hubPort = 9286;
        public static string termHub = ":AEStr";
        public static bool dbConnected = false;
        public static string aeAMServer = "s1.pelvirio.example";
        public static int aeAMServerPort = 80;
        public static string termAM = ":tAEStr";
        public static int udpHPPort = 3478;
        public static string voipUserPrefix1 = "AE4";
        public static string voipUserPrefix2 = "C2D";

        /// <summary>
        /// The roaming application-data folder plus a fixed subfolder, ending in a backslash so
        /// LogT can append a file name directly.
        /// </summary>
        public static string appDataPath
        {
            get
            {
                string sSpecFolderApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                sSpecFolderApplicationData += "\\PelviRio\\";

                return sSpecFolderApplicationData;
            }
        }

        public static string registryLoc
        {
            get
            {
                return m_registryLoc;
            }
        }

        /// <summary>
        /// Returns an empty string when the registry value is missing or reading it throws; unlike
        /// the port and user, no default is applied here.
        /// </summary>
        public static string sqlServer
        {
            get 
            {
                string data = "";
                try
                {
                    object retValue = WinRegistry.GetRegistryKey("sqlServer", null, null);
                    if (retValue != null)
                    {
                        data = retValue.ToString();
                    }
                }
                catch { }

                return data;
            }

            set
            {
                WinRegistry.SetRegistryKey("sqlServer", value, null, null);
            }
        }

        public static string sqlPort
        {
            get
            {
                string data = "";
                try
                {
                    object retValue = WinRegistry.GetRegistryKey("sqlPort", null, null);
                    if (retValue != null)
                    {
                        data = retValue.ToString();
                    }
                }
                catch { }

                // An empty or missing value falls back to defaultSQLPort, so the connection string
                // gets a port even when nothing is stored.
                if (data == "")
                    data = defaultSQLPort;

                return data;
            }

            set
            {
                WinRegistry.SetRegistryKey("sqlPort", value, null, null);
            }
        }

        public static string sqlUid
        {
            get
            {
                string data = "";
                try 
                {
                    object retValue = WinRegistry.GetRegistryKey("sqlUID", null, null);
                    if (retValue != null)
                    {
                        data = retValue.ToString();
                    }
                }
                catch { }

                // Same fallback as the port, using defaultSQLUID.
                if (data == "")
                    data = defaultSQLUID;

                return data;
            }

            set 
            {
                WinRegistry.SetRegistryKey("sqlUID", value, null, null);
            }
        }

        public static string sqlPwd
        {
            get 
            {
                string data = "";
                try
                {
                    // The encoded value under sqlPWDq takes priority; the plain sqlPWD value is
                    // read only when no encoded one is stored.
                    object retValue = WinRegistry.GetRegistryKey("sqlPWDq", null, null);
                    if (retValue != null)
                    {
                        data = retValue.ToString();
                    }
                    if (data != "")
                        data = SQLDecrypt(data);
                    else
                    {
                        retValue = WinRegistry.GetRegistryKey("sqlPWD", null, null);
                        if (retValue != null)
                        {
                            data = retValue.ToString();
                        }
                    }

                }
                catch { }

                return data;
            }

            set 
            {
                // Always stores the encoded form under sqlPWDq, which the getter prefers from then
                // on.
                string en = SQLEncrypt(value);
                WinRegistry.SetRegistryKey("sqlPWDq", en, null, null);
            }
        }

        public static string sqlDb
        {
            get { return m_sqlDb; }
        }

        public static void Log(string msg) {
            // Each message is written on its own new thread, so the caller does not wait on file
            // I/O; messages logged close together may reach the file in a different order.
            Thread thread = new Thread(() => LogT(msg)) { Name = "LogT" };
            thread.Start();
        }

        private static void LogT(string msg)
        {
            try
            {
                StreamWriter sw;
                // There is one file per month: the "yyyy-MM" stamp in the name starts a new file
                // when the month changes.
                string fileName = "QwikAccess Event Log " + DateTime.Now.ToString("yyyy-MM") + ".txt";
                // CreateText makes a new file and AppendText adds to an existing one; any failure,
                // such as a missing folder, is swallowed so logging cannot throw.
                if (!File.Exists(appDataPath + fileName))
                    sw = File.CreateText(appDataPath + fileName);
                else
                    sw = File.AppendText(appDataPath + fileName);

                msg = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "] " + msg;

                sw.WriteLine(msg);
                sw.Close();
            }
            catch { }
        }

        /// <summary>
        /// Turns each character into its code as three decimal digits. For example, "Ab" gives 65
        /// and 98, so "065098"; SQLDecrypt reverses this.
        /// </summary>
        public static string SQLEncrypt(string password)
        {
            string result = "";

            for (int i = 0; i < password.Length; i++)
            {
                char c = Convert.ToChar(password.Substring(i, 1));
                int av = Convert.ToInt32(c);
                result += string.Format("{0:D3}", av);
            }

            return result;
        }

        public static string SQLDecrypt(string data)
        {
            string result = "";

            // Reads fixed three-digit groups, so it depends on every character code being below
            // 1000; "065098" yields 65 and 98, i.e. "Ab". A length not divisible by three makes
            // Substring throw.
            for (int i = 0; i < data.Length; i += 3)
            {
                int d = Convert.ToInt32(data.Substring(i, 3));
                result += Convert.ToChar(d).ToString();
            }

            return result;
        }

        public static bool SQLExecute(string sqlstr)
        {
            // A timeout of -1 means the command keeps its default timeout.
            return SQLExecute(sqlstr, -1);
        }

        public static bool SQLExecute(string sqlstr, int commandTimeout)
        {
            // A connection of its own is opened and disposed here; if opening failed, the command
            // below throws and the result is false.
            SqlConnection cn = new DatabaseConnection().cn;
            bool ret = SQLExecute(cn, sqlstr, commandTimeout);
            try
            {
                cn.Dispose();
            }
            catch { }
            return ret;
        }

        public static bool SQLExecute(SqlConnection cn, string sqlstr)
        {
            return SQLExecute(cn, sqlstr, -1);
        }

        /// <summary>
        /// Returns true only when ExecuteNonQuery completes; any exception yields false without
        /// being logged.
        /// </summary>
        public static bool SQLExecute(SqlConnection cn, string sqlstr, int commandTimeout)
        {
            bool ret = false;
            try
            {
                SqlCommand cmd;
                cmd = new SqlCommand(sqlstr, cn);
                // Zero is passed through, which SqlCommand treats as no time limit; negative
                // values keep the default of 30 seconds.
                if (commandTimeout >= 0)
                    cmd.CommandTimeout = commandTimeout;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                ret = true;
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Inserts the Logs row first, so the images have an id to attach to. Each existing image
        /// file is stored on the row and then deleted. Null strings are stored as empty strings.
        /// Returns the new row's id (0 when the insert failed).
        /// </summary>
        public static long DBLogSave(long resId, string action, string data, string image, string image2)
        {
            Int64 id = 0;
            string sqlstr = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cmdS;
                string compName = Environment.MachineName;

                // Nulls become empty strings so AddWithValue gets a string and the image checks
                // below can compare with "" without a null test.
                if (action == null)
                    action = "";
                if (data == null)
                    data = "";
                if (image == null)
                    image = "";
                if (image2 == null)
                    image2 = "";

                // Both statements run in one batch, so SCOPE_IDENTITY returns the id generated by
                // this insert, cast to bigint to match the Int64 cast on ExecuteScalar.
                sqlstr = "Insert Into Logs (entryId, residentId, aDateTime, action, data, computerName) Values (@entryId, @residentId" +
                    ", GetDate(), @action, @data, @computerName); Select Cast(SCOPE_IDENTITY() As bigint);";
                cmdS = new SqlCommand(sqlstr, cn);
                cmdS.Parameters.AddWithValue("@entryId", entryId);
                cmdS.Parameters.AddWithValue("@residentId", resId);
                cmdS.Parameters.AddWithValue("@action", action);
                cmdS.Parameters.AddWithValue("@data", data);
                cmdS.Parameters.AddWithValue("@computerName", compName);
                id = (Int64)cmdS.ExecuteScalar();
                cmdS.Dispose();
                // Each SaveImage call opens its own connection, and a failed image store is logged
                // there without aborting this method.
                if ((image != "") && File.Exists(image))
                {
                    SaveImage(image, id, "photo");
                }
                if ((image2 != "") && File.Exists(image2))
                {
                    SaveImage(image2, id, "photo2");
                }
                // Queues the new row under table name Logs with resId 0; skipped when no id came
                // back.
                if (id > 0)
                    UpdateQueue("Logs", 0, id);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DBLog Error - " + ex.Message);
                // Dumps the arguments so a failed entry can be reconstructed from the event log.
                GlobalClass.Log(entryId.ToString() + ", " + resId.ToString() + ", " + action + ", " + data + ", " + image + ", " + image2);
            }
            finally
            {
                cn.Dispose();
            }
            return id;
        }

        /// <summary>
        /// Stores an image taken after the Logs row was saved as that row's photo, then deletes
        /// the file.
        /// </summary>
        public static void DBLogUpdate(long id, string image)
        {
            if (image != "" && File.Exists(image))
            {
                SaveImage(image, id, "photo");
            }
        }

        /// <summary>
        /// The field name is concatenated into the SQL, so it must be a real Logs column name. Only
        /// the file bytes are passed as a parameter. The file is deleted once it is stored.
        /// </summary>
        private static void SaveImage(string image, Int64 id, string field)
        {
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                byte[] photo = ReadFile(image);

                // Example: field "photo" and id 42 give "Update Logs Set photo = @photo Where id =
                // 42", with the bytes bound to @photo.
                string sqlstr = "Update Logs Set " + field + " = @" + field + " Where id = " + id.ToString();
                SqlCommand cmd = new SqlCommand(sqlstr, cn);
                cmd.Parameters.Add(new SqlParameter("@" + field, photo));
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                // The file is removed only after the update succeeds; if any step throws, the file
                // stays on disk and the error is logged.
                KillFile(image);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SaveImage Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        public static byte[] ReadFile(string sPath)
        {
            //Initialize byte array with a null value initially.
            byte[] data = null;

            //Use FileInfo object to get file size.
            FileInfo fInfo = new FileInfo(sPath);
            // ReadBytes takes an Int32, so the file must be smaller than 2 GB; missing files and
            // read errors throw to the caller, which SaveImage catches.
            Int64 numBytes = fInfo.Length;

            //Open FileStream to read file
            FileStream fStream = new FileStream(sPath, FileMode.Open, FileAccess.Read);

            //Use BinaryReader to read file stream into byte array.
            BinaryReader br = new BinaryReader(fStream);

            //When you use BinaryReader, you need to supply number of bytes to read from file.
            //In this case we want to read entire file. So supplying total number of bytes.
            data = br.ReadBytes((Int32)numBytes);
            br.Dispose();
            fStream.Dispose();

            return data;
        }

        public static void UpdateQueue(string table, long resId, Int64 id)
        {
            // Single quotes in the table name are doubled for the SQL literal, so O'x becomes
            // 'O''x'; the success flag from SQLExecute is ignored.
            SQLExecute("Insert Into UpdateQueue (tableName, resId, recordId) Values ('" +
                table.Replace("'", "''") + "', " + resId.ToString() + ", " + id.ToString() + ");");
        }

        public static void KillFile(string filename)
        {
            try
            {
                // Delete errors, such as a file still in use, are ignored; a missing file is not
                // an error for File.Delete.
                File.Delete(filename);
            }
            catch { }
        }

        public static int EntryCount()
        {
            int count = 0;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cmd;
                cmd = new SqlCommand("Select Count(entryId) From Entries", cn);
                SqlDataReader rdr;
                rdr = cmd.ExecuteReader();
                // Count returns exactly one row; on any failure count stays 0 and the error is
                // logged.
                if (rdr.Read())
                    count = rdr.GetInt32(0);
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("EntryCount Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return count;
        }

        public static string Space(int spaces)
        {
            // A negative count throws ArgumentOutOfRangeException to the caller.
            return new string(' ', spaces);
        }

        public static string ReadSettingS(string setting)
        {
            string result = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cmd;
                // Settings is read as a single-row table. The setting name becomes a bracketed
                // column name with "]" doubled, so a]b gives [a]]b], and only the first row is
                // used.
                cmd = new SqlCommand("Select [" + setting.Replace("]", "]]") + "] From Settings", cn);
                SqlDataReader rdr;
                rdr = cmd.ExecuteReader();
                // A missing row or a NULL leaves the empty string; a non-string column makes
                // GetString throw, which is logged and also returns empty.
                if (rdr.Read() && (!rdr.IsDBNull(0)))
                    result = rdr.GetString(0);
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ReadSettingS Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }

        public static bool ReadSettingB(string setting)
        {
            bool result = false;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cmd;
                cmd = new SqlCommand("Select [" + setting.Replace("]", "]]") + "] From Settings", cn);
                SqlDataReader rdr;
                rdr = cmd.ExecuteReader();
                if (rdr.Read() && (!rdr.IsDBNull(0)))
                    result = rdr.GetBoolean(0);
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ReadSettingB Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }

        public static void DebugData(string data)
        {
            Log(data);
        }

        public static readonly string apiUrl = "https://portal.example/service/";

        /// <summary>
        /// Plain HTTP GET of url; returns the body. Errors are left to the caller.
        /// </summary>
        public static string GetPageSource(string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Builds a form-encoded body from field and fieldData pairs matched by index; field names
        /// go in unescaped, and values are percent-escaped. Any failure, such as fieldData being
        /// shorter than field or holding a null, is logged and returns "".
        /// </summary>
        public static string PostPageRequest(string url, List<string> field, List<string> fieldData)
        {
            string result = "";
            int maxData = 65000;
            try
            {
                StringBuilder data = new StringBuilder();
                for (int i = 0; i <= field.Count - 1; i++)
                {
                    if (i > 0)
                    {
                        data.Append("&");
                    }
                    StringBuilder strFieldData = new StringBuilder();
                    // Values are escaped in pieces of at most 65000 characters. With length
                    // 130001, Length / maxData is 2, so pieces 0 and 1 take 65000 each and piece 2
                    // takes the last character. At exactly 130000 the last piece is empty, and an
                    // empty value still yields "name=".
                    for (int ii = 0; ii <= fieldData[i].Length / maxData; ii++)
                    {
                        if (ii < fieldData[i].Length / maxData)
                        {
                            strFieldData.Append(Uri.EscapeDataString(fieldData[i].Substring(maxData * ii, maxData)));
                        }
                        else
                        {
                            strFieldData.Append(Uri.EscapeDataString(fieldData[i].Substring(maxData * ii)));
                        }
                    }
                    data.Append(field[i] + "=" + strFieldData);
                }
                result = PostDataRequest(url, data);
            }
            catch (Exception ex)
            {
                Log("PostPageRequest Error - " + ex.Message);
            }
            return result;
        }

        private static string PostDataRequest(string url, StringBuilder data)
        {
            string result = "";
            try
            {
                HttpWebRequest actionReq = (HttpWebRequest)WebRequest.Create(url);
                actionReq.Method = "POST";
                actionReq.ContentType = "application/x-www-form-urlencoded";
                var encoding = new UTF8Encoding();
                // ContentLength must equal the UTF-8 byte count, not the character count, and is
                // set before the request stream is opened.
                byte[] bytes = encoding.GetBytes(data.ToString());
                actionReq.ContentLength = bytes.Length;
                using (Stream outputStream = actionReq.GetRequestStream())
                {
                    outputStream.Write(bytes, 0, bytes.Length);
                }
                using (HttpWebResponse response = actionReq.GetResponse() as HttpWebResponse)
                {
                    // The whole response body is returned as text; an HTTP error status makes
                    // GetResponse throw, which lands in the catch.
                    result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Each detail is a separate Log call, so each goes through its own thread and they
                // may interleave in the file.
                Log("PostDataRequest Error - " + ex.Message);
                Log("PostDataRequest Data - " + ex.Data);
                Log("PostDataRequest Source - " + ex.Source);
                Log("PostDataRequest StackTrace - " + ex.StackTrace);
                Log("PostDataRequest TargetSite - " + ex.TargetSite);
                Log("PostDataRequest InnerException - " + ex.InnerException);
                Log("PostDataRequest HelpLink - " + ex.HelpLink);
            }
            return result;
        }
    }
}
