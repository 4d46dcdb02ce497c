/*
 * Holds the configuration of one entry and fills it from the matching row of the Entries table.
 * The configuration covers directory display, modem and serial telephony, STR devices, door
 * release, camera, logo and VoIP options. The constructor applies built-in defaults through
 * ResetSettings. LoadSettings then calls CheckEntryId to settle GlobalClass.entryId, clears a
 * subset of fields and reads the row, calling GetWelcomeButtonLabel and CallForwardingAvailable on
 * the way. All four database methods share GlobalClass.entryId, which CheckEntryId also keeps in
 * the registry through WinRegistry. Each opens its own connection from DatabaseConnection,
 * disposes it in finally and logs errors through GlobalClass.Log instead of throwing.
 */
using System;
using System.Data.SqlClient;

namespace PelviRio
{
    /// <summary>
    /// Every setting is a public read-write property with no validation, so the ranges described in
    /// these comments come only from how LoadSettings and ResetSettings fill them.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Read from entryName with ToString, so a null column yields an empty string rather than
        /// an error.
        /// </summary>
        public string entryName { get; set; }
        public string welcomeName { get; set; }
        public string mesLine1 { get; set; }
        public string mesLine2 { get; set; }
        public string mesLine3 { get; set; }
        /// <summary>
        /// ResetSettings defaults this to "Q", but LoadSettings reads the column with ToString and
        /// no null check, so a matching row with a null keyboardType sets it to an empty string,
        /// not "Q".
        /// </summary>
        public string keyboardType { get; set; }
        public bool voicePrompts { get; set; }
        public bool firstNameSearch { get; set; }
        public bool sortBySuite { get; set; }
        public string language { get; set; }
        public bool camera { get; set; }
        /// <summary>
        /// Defaults to an empty string, and LoadSettings never clears it before reading.
        /// </summary>
        public string ipCamURL { get; set; }
        /// <summary>
        /// Derived from ipCamURL rather than read from a column of its own.
        /// </summary>
        public bool ipCamURL_Mjpeg { get; set; }
        public bool hideKeyboard { get; set; }
        public bool minimize { get; set; }
        /// <summary>
        /// Read only when usingModem is true, through Convert.ToInt16, so a value above 32767
        /// aborts the load; otherwise it stays 0 from the reset in LoadSettings.
        /// </summary>
        public int displayTabs { get; set; }
        public bool displayStaff { get; set; }
        public bool displayPackageIcon { get; set; }
        public bool canEditMailRoom { get; set; }
        public bool requireSignature { get; set; }
        public bool scanPackages { get; set; }
        /// <summary>
        /// dName and dSuite default to true, dFloor and dBuilding to false. LoadSettings reads all
        /// four without null checks, so a null in any of them aborts the rest of the load.
        /// </summary>
        public bool dName { get; set; }
        public bool dSuite { get; set; }
        public bool dFloor { get; set; }
        public bool dBuilding { get; set; }
        /// <summary>
        /// slideShow, slideChange, hideSlideText, holidayThemed and hideHolidayText are int
        /// properties filled through Convert.ToInt16. Each therefore accepts only values from
        /// -32768 to 32767 from the database.
        /// </summary>
        public int slideShow { get; set; }
        public int slideChange { get; set; }
        public int hideSlideText { get; set; }
        public int holidayThemed { get; set; }
        public int hideHolidayText { get; set; }
        /// <summary>
        /// Defaults to 15. When a row matches, the unguarded read either replaces it or throws.
        /// </summary>
        public int welcomeTime { get; set; }
        public bool usingWelcomeButton { get; set; }
        public string welcomeButtonLabel { get; set; }
        public bool usingModem { get; set; }
        public bool usingSerialCommPort { get; set; }
        public bool usingSTR { get; set; }
        public bool displayNotes { get; set; }
        public bool displayPhoto { get; set; }
        public bool usingMessaging { get; set; }
        public bool dButton1 { get; set; }
        public bool dButton2 { get; set; }
        public bool dButton3 { get; set; }
        /// <summary>
        /// Defaults to 15 and, like welcomeTime, goes through Convert.ToInt16 when a row loads.
        /// </summary>
        public int callBoxTime { get; set; }
        /// <summary>
        /// This is the one dialing flag that LoadSettings resets to true rather than false, so a
        /// null dial1 column leaves it true.
        /// </summary>
        public bool dial1 { get; set; }
        public bool noDial1Local { get; set; }
        public string localAreaCode { get; set; }
        public bool dialAreaCode { get; set; }
        public string dialPrefix { get; set; }
        /// <summary>
        /// Both reset paths set this to -1, and it is replaced only when usingModem is true. The
        /// qwikID column is consulted only when it equals 2.
        /// </summary>
        public int talkListen { get; set; }
        public bool twoLines { get; set; }
        public bool telQwikID { get; set; }
        /// <summary>
        /// phoneDevice and maxCallLen are set only when usingModem is true, and LoadSettings does
        /// not clear them. Turning the modem off therefore keeps their values from a previous load
        /// until ResetSettings runs.
        /// </summary>
        public string phoneDevice { get; set; }
        public int maxCallLen { get; set; }
        /// <summary>
        /// serialCommPort is read without a null check, and serialCommPort2 only when non-null.
        /// LoadSettings clears neither, so a null serialCommPort2 column keeps its earlier value.
        /// </summary>
        public int serialCommPort { get; set; }
        public int serialCommPort2 { get; set; }
        public bool tenantAccess { get; set; }
        /// <summary>
        /// These three are filled inside their own try block, and LoadSettings does not clear any
        /// of them first.
        /// </summary>
        public int taRelayBoard { get; set; }
        public int taRelay { get; set; }
        public float taRelayLength { get; set; }
        public bool usingCommonWires { get; set; }
        public bool switchConsole { get; set; }
        public int dtmfCommPort { get; set; }
        public int tt33Station { get; set; }
        public bool strQwikID { get; set; }
        public string strAddr1 { get; set; }
        public string strAddr2 { get; set; }
        public bool usingSTRCallForward { get; set; }
        public float strCallForwardLength { get; set; }
        public bool usingSTRHandset { get; set; }
        public bool displaySTRMsgLED { get; set; }
        public bool strDoorRelease { get; set; }
        /// <summary>
        /// Zero in any of these three means unset. LoadSettings resets all three to 0 before
        /// reading, so a null or blank column keeps 0.
        /// </summary>
        public int strDoorReleaseB { get; set; }
        public int strDoorReleaseR { get; set; }
        public float strDoorReleaseL { get; set; }
        public bool canTurnOnDoorMon { get; set; }
        public bool blankDirOnLoad { get; set; }
        /// <summary>
        /// Not a column of this entry. It is true when some row of Entries names this entry as its
        /// forwarding target with forwarding allowed.
        /// </summary>
        public bool callForwarding { get; set; }
        public bool displayQwikCAM { get; set; }
        public string logoFilename { get; set; }
        public bool logoLocation { get; set; }
        public bool usingVoIP { get; set; }
        /// <summary>
        /// The three SIP strings come from the columns sipUser, sipPwd and authUser, and only when
        /// usingVoIP is true; otherwise LoadSettings leaves them empty.
        /// </summary>
        public string voipSipUser { get; set; }
        public string voipSipPwd { get; set; }
        public string voipAuthUser { get; set; }
        public bool voipEchoCancel { get; set; }
        public bool voipAGC { get; set; }
        public bool voipMicBoost { get; set; }
        public bool voipHandset { get; set; }
        /// <summary>
        /// ResetSettings gives both volumes 0, while LoadSettings sets them to 5 before reading.
        /// After a load with VoIP off, both volumes are therefore 5.
        /// </summary>
        public int voipVolumeOut { get; set; }
        public int voipVolumeIn { get; set; }
        public string voipAudioOut { get; set; }
        public string voipAudioIn { get; set; }
        /// <summary>
        /// Because ResetSettings skips these two, right after construction usingGolmar is false and
        /// golmarE100IP is null until LoadSettings sets it to an empty string.
        /// </summary>
        public bool usingGolmar { get; set; }
        public string golmarE100IP { get; set; }
        public bool takePhotos { get; set; }
        public bool editNotes { get; set; }
        public bool lockDirectory { get; set; }

        /// <summary>
        /// Only applies the defaults. No database access happens and GlobalClass.entryId is not
        /// touched until LoadSettings is called.
        /// </summary>
        public Settings()
        {
            ResetSettings();
        }

        /// <summary>
        /// Loads this panel's row from Entries over the defaults, after CheckEntryId has settled
        /// which entry this computer serves. Any failure is logged and swallowed, so fields read
        /// before the failing column keep their new values and the rest keep their earlier values.
        /// </summary>
        public void LoadSettings()
        {
            // Created before the try, so a failure while creating it is not caught by this method.
            // The finally block disposes it on both success and error.
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // Must run first: it sets GlobalClass.entryId, which the query below and both
                // helper lookups depend on.
                CheckEntryId();

                // These fields are reset here and not only in the constructor, because the reads
                // below set them only when a column is non-null or a feature flag is on. Without
                // the reset, a second load would keep values left over from the previous load.
                welcomeName = "";

                telQwikID = false;
                displayTabs = 0;
                tenantAccess = false;
                usingCommonWires = false;
                switchConsole = false;
                usingWelcomeButton = false;
                welcomeButtonLabel = "";
                dial1 = true;
                noDial1Local = false;
                localAreaCode = "";
                dialAreaCode = false;
                dialPrefix = "";
                tt33Station = 0;
                strQwikID = false;
                strAddr1 = "";
                strAddr2 = "";
                usingSTRCallForward = false;
                strCallForwardLength = 0;
                usingSTRHandset = false;
                displaySTRMsgLED = false;

                strDoorRelease = false;
                strDoorReleaseB = 0;
                strDoorReleaseR = 0;
                strDoorReleaseL = 0;
                canTurnOnDoorMon = false;

                callForwarding = false;
                displayQwikCAM = false;
                // Reset to true here because the camera block below can only set it false. Without
                // this reset, a still-image URL from an earlier load would keep it false.
                ipCamURL_Mjpeg = true;
                logoFilename = "";
                logoLocation = false;

                usingVoIP = false;
                voipSipUser = "";
                voipSipPwd = "";
                voipAuthUser = "";
                voipEchoCancel = false;
                voipAGC = false;
                voipMicBoost = false;
                voipHandset = false;
                // Here the VoIP volumes default to 5, whereas ResetSettings sets them to 0. A null
                // volume column therefore loads as 5.
                voipVolumeIn = 5;
                voipVolumeOut = 5;
                voipAudioOut = "";
                voipAudioIn = "";

                usingGolmar = false;
                golmarE100IP = "";

                talkListen = -1;

                takePhotos = false;
                editNotes = false;
                
                lockDirectory = false;

                // SELECT * means every column is looked up by name below. A renamed or missing
                // column makes its indexer throw, which ends the load at that point.
                SqlCommand cmd = new SqlCommand("Select * From Entries Where entryId = @entryId", cn);
                // If CheckEntryId left the id at 0, only a row whose entryId is 0 can match.
                cmd.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                SqlDataReader rdr = cmd.ExecuteReader();
                // If no row matches, all fields keep the defaults set above.
                if (rdr.Read())
                {
                    entryName = rdr["entryName"].ToString();

                    if (rdr["welcomeName"] != DBNull.Value)
                    {
                        welcomeName = rdr["welcomeName"].ToString();
                    }

                    language = rdr["language"].ToString();
                    // An empty or null language column falls back to English.
                    if (language == "")
                    {
                        language = "English";
                    }

                    // Convert.ToInt16 throws on a null column or on a value outside the 16-bit
                    // range, and that aborts the rest of the load.
                    welcomeTime = Convert.ToInt16(rdr["welcomeTime"]);

                    // A null usingWelcomeButton keeps false from the reset. That also skips the
                    // label lookup and the STR call-forwarding reads further down.
                    if (rdr["usingWelcomeButton"] != DBNull.Value)
                    {
                        usingWelcomeButton = Convert.ToBoolean(rdr["usingWelcomeButton"]);
                    }

                    // This runs only after usingWelcomeButton has been read, and it opens its own
                    // connection while this reader is still open.
                    if (usingWelcomeButton)
                    {
                        welcomeButtonLabel = GetWelcomeButtonLabel();
                    }

                    // This and the other unguarded Convert calls throw on a null column, because
                    // DBNull cannot convert to a bool or a number. The outer catch then logs the
                    // error and every later field keeps its value.
                    usingModem = Convert.ToBoolean(rdr["usingModem"]);
                    if (usingModem)
                    {
                        // A null phoneDevice column becomes an empty string through ToString.
                        phoneDevice = rdr["phoneDevice"].ToString();

                        // talkListen uses Convert.ToInt32, while displayTabs on the next line uses
                        // Convert.ToInt16. talkListen therefore takes any 32-bit value, but
                        // displayTabs is limited to 16-bit values.
                        talkListen = Convert.ToInt32(rdr["talkListen"]);
                        displayTabs = Convert.ToInt16(rdr["displayTabs"]);
                        maxCallLen = Convert.ToInt32(rdr["maxCallLen"]);

                        // The qwikID column is read only when talkListen is 2; for any other mode
                        // telQwikID stays false.
                        if (talkListen == 2)
                        {
                            telQwikID = Convert.ToBoolean(rdr["qwikID"]);
                        }

                        twoLines = Convert.ToBoolean(rdr["twoLines"]);
                        
                        // Queries other rows on a separate connection while this reader is still
                        // open. A failure inside is logged there and gives false.
                        callForwarding = CallForwardingAvailable();
                    }

                    displayStaff = Convert.ToBoolean(rdr["displayStaff"]);

                    // usingSerialCommPort also gates the STR call-forwarding reads further down,
                    // together with usingWelcomeButton.
                    usingSerialCommPort = Convert.ToBoolean(rdr["usingSerialCommPort"]);
                    if (usingSerialCommPort)
                    {
                        serialCommPort = Convert.ToInt32(rdr["serialCommPort"]);

                        if (rdr["serialCommPort2"] != DBNull.Value)
                        {
                            serialCommPort2 = Convert.ToInt32(rdr["serialCommPort2"]);
                        }

                        // Read without a null check, so a null tenantAccess column aborts the load
                        // even though the relay reads below are protected.
                        tenantAccess = Convert.ToBoolean(rdr["tenantAccess"]);
                        // Relay read errors are caught here so that a bad relay column does not
                        // abort the remaining settings.
                        if (tenantAccess)
                        {
                            try
                            {
                                // For example, if taRelay fails to convert, taRelayBoard is
                                // already updated while taRelay and taRelayLength keep their
                                // previous values. Loading then continues with usingCommonWires.
                                taRelayBoard = Convert.ToInt32(rdr["taRelayBoard"]);
                                taRelay = Convert.ToInt32(rdr["taRelay"]);
                                taRelayLength = Convert.ToSingle(rdr["taRelayLength"]);
                            }
                            catch (Exception exp)
                            {
                                GlobalClass.Log("LoadSettings - Tenant Access Error - " + exp.Message);
                            }
                        }

                        usingCommonWires = Convert.ToBoolean(rdr["usingCommonWires"]);
                        // switchConsole is true only for the value 1. Any other number leaves it
                        // false, and a null column throws.
                        if (Convert.ToInt16(rdr["switchConsole"]) == 1)
                        {
                            switchConsole = true;
                        }

                        // Read only when usingSerialCommPort is true and not cleared by
                        // LoadSettings, so it keeps its earlier value when the serial port is off.
                        dtmfCommPort = Convert.ToInt32(rdr["dtmfCommPort"]);
                    }

                    // Every column in the STR block is checked for null, so unlike the serial
                    // block a null there keeps the reset default instead of aborting the load.
                    usingSTR = Convert.ToBoolean(rdr["usingSTR"]);
                    if (usingSTR)
                    {
                        if (rdr["tt33Station"] != DBNull.Value)
                        {
                            tt33Station = Convert.ToInt32(rdr["tt33Station"]);
                        }

                        if (rdr["strQwikID"] != DBNull.Value)
                        {
                            strQwikID = Convert.ToBoolean(rdr["strQwikID"]);
                        }

                        if (rdr["strAddr1"] != DBNull.Value)
                        {
                            strAddr1 = rdr["strAddr1"].ToString();
                        }

                        if (rdr["strAddr2"] != DBNull.Value)
                        {
                            strAddr2 = rdr["strAddr2"].ToString();
                        }

                        // STR call forwarding is read only when the welcome button and the serial
                        // port are both in use; otherwise it stays off with length 0.
                        if (usingWelcomeButton && usingSerialCommPort)
                        {
                            if (rdr["usingSTRCallForward"] != DBNull.Value)
                            {
                                usingSTRCallForward = Convert.ToBoolean(rdr["usingSTRCallForward"]);
                            }
                            if (rdr["strCallForwardLength"] != DBNull.Value)
                            {
                                strCallForwardLength = Convert.ToSingle(rdr["strCallForwardLength"]);
                            }
                        }

                        if (rdr["usingSTRHandset"] != DBNull.Value)
                        {
                            usingSTRHandset = Convert.ToBoolean(rdr["usingSTRHandset"]);
                        }

                        if (rdr["displaySTRMsgLED"] != DBNull.Value)
                        {
                            displaySTRMsgLED = Convert.ToBoolean(rdr["displaySTRMsgLED"]);
                        }
                        
                        if (rdr["strDoorRelease"] != DBNull.Value)
                        {
                            strDoorRelease = Convert.ToBoolean(rdr["strDoorRelease"]);
                        }
                        // Board, relay and length are read only when the flag itself is set, so a
                        // row with the flag off keeps all three at 0.
                        if (strDoorRelease)
                        {
                            // The empty-string check skips blank text values that Convert.ToInt32
                            // would reject.
                            if (rdr["strDoorReleaseB"] != DBNull.Value && rdr["strDoorReleaseB"].ToString() != "")
                            {
                                // A non-blank text value that is not a number, such as "A", still
                                // throws FormatException and ends the load.
                                strDoorReleaseB = Convert.ToInt32(rdr["strDoorReleaseB"]);
                            }
                            if (rdr["strDoorReleaseR"] != DBNull.Value && rdr["strDoorReleaseR"].ToString() != "")
                            {
                                strDoorReleaseR = Convert.ToInt32(rdr["strDoorReleaseR"]);
                            }
                            
                            if (rdr["strDoorReleaseL"] != DBNull.Value)
                            {
                                // The length is a float, so a value such as 0.5 counts as non-zero
                                // in the check below.
                                strDoorReleaseL = Convert.ToSingle(rdr["strDoorReleaseL"]);
                            }

                            // Door release is turned off unless board, relay and length are all
                            // non-zero. For example, board 2, relay 0 and length 1.5 disables it.
                            if (strDoorReleaseB == 0 || strDoorReleaseR == 0 || strDoorReleaseL == 0)
                                strDoorRelease = false;
                        }

                        if (rdr["canTurnOnDoorMon"] != DBNull.Value)
                        {
                            // Read whenever usingSTR is true, independent of strDoorRelease.
                            canTurnOnDoorMon = Convert.ToBoolean(rdr["canTurnOnDoorMon"]);
                        }
                    }

                    // Read without a null check. When it is false, ipCamURL, ipCamURL_Mjpeg and
                    // displayQwikCAM keep their values from the reset or from an earlier load.
                    camera = Convert.ToBoolean(rdr["camera"]);
                    if (camera)
                    {
                        if (rdr["ipCamURL"] != DBNull.Value)
                        {
                            // A null ipCamURL column keeps whatever ipCamURL held before this
                            // load, and the .jpg test below then runs on that old value.
                            ipCamURL = rdr["ipCamURL"].ToString();
                        }

                        // A URL containing ".jpg" after its first character marks the camera as
                        // still-image rather than MJPEG. A match at index 0 does not count,
                        // because the test is > 0. Otherwise the flag stays true.
                        if (ipCamURL.ToLower().IndexOf(".jpg") > 0)
                        {
                            // For example, "cam/snap.JPG" lowercases to contain ".jpg" at index 8,
                            // so this sets the flag false; "cam/video" has no match (IndexOf gives
                            // -1) and the flag stays true.
                            ipCamURL_Mjpeg = false;
                        }

                        if (rdr["displayQwikCAM"] != DBNull.Value)
                        {
                            displayQwikCAM = Convert.ToBoolean(rdr["displayQwikCAM"]);
                        }
                    }

                    keyboardType = rdr["keyboardType"].ToString();
                    hideKeyboard = Convert.ToBoolean(rdr["hideKeyboard"]);
                    
                    // The three message lines are read with ToString and no null check, so each
                    // becomes an empty string when its column is null.
                    mesLine1 = rdr["mesLine1"].ToString();
                    mesLine2 = rdr["mesLine2"].ToString();
                    mesLine3 = rdr["mesLine3"].ToString();

                    if (rdr["logoFilename"] != DBNull.Value)
                    {
                        logoFilename = rdr["logoFilename"].ToString();
                    }
                    if (rdr["logoLocation"] != DBNull.Value)
                    {
                        logoLocation = Convert.ToBoolean(rdr["logoLocation"]);
                    }

                    minimize = Convert.ToBoolean(rdr["minimize"]);
                    // Like qwikID and the SIP columns, the columns here (voice, and messaging
                    // further down) have names that differ from their properties.
                    voicePrompts = Convert.ToBoolean(rdr["voice"]);
                    sortBySuite = Convert.ToBoolean(rdr["sortBySuite"]);
                    displayNotes = Convert.ToBoolean(rdr["displayNotes"]);
                    displayPhoto = Convert.ToBoolean(rdr["displayPhoto"]);
                    firstNameSearch = Convert.ToBoolean(rdr["firstNameSearch"]);
                    canEditMailRoom = Convert.ToBoolean(rdr["canEditMailRoom"]);
                    displayPackageIcon = Convert.ToBoolean(rdr["displayPackageIcon"]);

                    // requireSignature and scanPackages are read only when non-null, and
                    // LoadSettings does not clear them. A null column therefore keeps the value
                    // from construction or an earlier load.
                    if (rdr["requireSignature"] != DBNull.Value)
                    {
                        requireSignature = Convert.ToBoolean(rdr["requireSignature"]);
                    }

                    if (rdr["scanPackages"] != DBNull.Value)
                    {
                        scanPackages = Convert.ToBoolean(rdr["scanPackages"]);
                    }

                    usingMessaging = Convert.ToBoolean(rdr["messaging"]);

                    if (rdr["dial1"] != DBNull.Value)
                    {
                        dial1 = Convert.ToBoolean(rdr["dial1"]);
                    }

                    if (rdr["noDial1Local"] != DBNull.Value)
                    {
                        noDial1Local = Convert.ToBoolean(rdr["noDial1Local"]);
                    }

                    if (rdr["localAreaCode"] != DBNull.Value)
                    {
                        localAreaCode = rdr["localAreaCode"].ToString();
                    }

                    if (rdr["dialAreaCode"] != DBNull.Value)
                    {
                        dialAreaCode = Convert.ToBoolean(rdr["dialAreaCode"]);
                    }

                    if (rdr["dialPrefix"] != DBNull.Value)
                    {
                        dialPrefix = rdr["dialPrefix"].ToString();
                    }

                    dName = Convert.ToBoolean(rdr["dName"]);
                    dSuite = Convert.ToBoolean(rdr["dSuite"]);
                    dFloor = Convert.ToBoolean(rdr["dFloor"]);
                    dBuilding = Convert.ToBoolean(rdr["dBuilding"]);
                    
                    slideShow = Convert.ToInt16(rdr["slideShow"]);
                    slideChange = Convert.ToInt16(rdr["slideChange"]);
                    hideSlideText = Convert.ToInt16(rdr["hideSlideText"]);

                    holidayThemed = Convert.ToInt16(rdr["holidayThemed"]);
                    hideHolidayText = Convert.ToInt16(rdr["hideHolidayText"]);

                    dButton1 = Convert.ToBoolean(rdr["dButton1"]);
                    dButton2 = Convert.ToBoolean(rdr["dButton2"]);
                    dButton3 = Convert.ToBoolean(rdr["dButton3"]);

                    callBoxTime = Convert.ToInt16(rdr["callBoxTime"]);

                    // Follows the same rule as requireSignature: it is not cleared by
                    // LoadSettings, so a null column keeps the earlier value.
                    if (rdr["blankDirOnLoad"] != DBNull.Value)
                    {
                        blankDirOnLoad = Convert.ToBoolean(rdr["blankDirOnLoad"]);
                    }

                    // The VoIP fields are read only when the flag column is non-null and true;
                    // otherwise they keep the cleared values set above.
                    if (rdr["usingVoIP"] != DBNull.Value)
                    {
                        usingVoIP = Convert.ToBoolean(rdr["usingVoIP"]);

                        if (usingVoIP)
                        {
                            if (rdr["sipUser"] != DBNull.Value)
                            {
                                voipSipUser = rdr["sipUser"].ToString();
                            }
                        
                            if (rdr["sipPwd"] != DBNull.Value)
                            {
                                voipSipPwd = rdr["sipPwd"].ToString();
                            }
                        
                            if (rdr["authUser"] != DBNull.Value)
                            {
                                voipAuthUser = rdr["authUser"].ToString();
                            }
                        
                            if (rdr["voipEchoCancel"] != DBNull.Value)
                            {
                                voipEchoCancel = Convert.ToBoolean(rdr["voipEchoCancel"]);
                            }

                            if (rdr["voipAGC"] != DBNull.Value)
                            {
                                voipAGC = Convert.ToBoolean(rdr["voipAGC"]);
                            }

                            if (rdr["voipMicBoost"] != DBNull.Value)
                            {
                                voipMicBoost = Convert.ToBoolean(rdr["voipMicBoost"]);
                            }

                            if (rdr["voipHandset"] != DBNull.Value)
                            {
                                voipHandset = Convert.ToBoolean(rdr["voipHandset"]);
                            }

                            if (rdr["voipVolumeOut"] != DBNull.Value)
                            {
                                voipVolumeOut = Convert.ToInt32(rdr["voipVolumeOut"]);
                            }

                            if (rdr["voipVolumeIn"] != DBNull.Value)
                            {
                                voipVolumeIn = Convert.ToInt32(rdr["voipVolumeIn"]);
                            }

                            if (rdr["voipAudioOut"] != DBNull.Value)
                            {
                                voipAudioOut = rdr["voipAudioOut"].ToString();
                            }

                            if (rdr["voipAudioIn"] != DBNull.Value)
                            {
                                voipAudioIn = rdr["voipAudioIn"].ToString();
                            }
                        }
                    }

                    // The explicit false in the else branch matches the reset done before the
                    // query, so a null usingGolmar column yields false either way.
                    if (rdr["usingGolmar"] != DBNull.Value)
                    {
                        usingGolmar = Convert.ToBoolean(rdr["usingGolmar"]);
                    }
                    else
                    {
                        usingGolmar = false;
                    }

                    if (usingGolmar)
                    {
                        // Read only when usingGolmar is true; otherwise it stays empty from the
                        // reset before the query.
                        if (rdr["golmarE100IP"] != DBNull.Value)
                            golmarE100IP = rdr["golmarE100IP"].ToString();
                    }

                    if (rdr["takePhotos"] != DBNull.Value)
                    {
                        takePhotos = Convert.ToBoolean(rdr["takePhotos"]);
                    }

                    if (rdr["editNotes"] != DBNull.Value)
                    {
                        editNotes = Convert.ToBoolean(rdr["editNotes"]);
                    }
                    
                    if (rdr["lockDirectory"] != DBNull.Value)
                    {
                        lockDirectory = Convert.ToBoolean(rdr["lockDirectory"]);
                    }
                }
                // The reader is closed only on success. On an exception, disposing the connection
                // in finally is what releases it.
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception exp)
            {
                GlobalClass.Log("LoadSettings Error - " + exp.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Sets every field to its built-in default. This method sets golmar fields nowhere, so
        /// they keep their previous values.
        /// </summary>
        public void ResetSettings()
        {
            // Unlike LoadSettings, this also sets entryName and language. Calling it on its own
            // clears them without touching GlobalClass.entryId.
            entryName = "";
            welcomeName = "";

            mesLine1 = "";
            mesLine2 = "";
            mesLine3 = "";

            keyboardType = "Q";
            voicePrompts = false;
            firstNameSearch = false;
            sortBySuite = false;

            language = "English";

            camera = false;
            ipCamURL = "";
            ipCamURL_Mjpeg = true;
            hideKeyboard = false;
            minimize = false;

            displayTabs = 0;
            displayStaff = false;
            displayPackageIcon = false;
            canEditMailRoom = false;
            requireSignature = false;
            scanPackages = false;

            dName = true;
            dSuite = true;
            dFloor = false;
            dBuilding = false;
            
            // Slide and timing defaults are slideShow 1, slideChange 15, welcomeTime 15 and
            // callBoxTime 15. When a row loads, unguarded reads overwrite all of them.
            slideShow = 1;
            slideChange = 15;
            hideSlideText = 0;

            holidayThemed = 0;
            hideHolidayText = 0;

            welcomeTime = 15;

            usingModem = false;
            usingSerialCommPort = false;
            usingSTR = false;
            displayNotes = false;
            displayPhoto = false;
            usingMessaging = false;

            dButton1 = true;
            dButton2 = true;
            dButton3 = true;

            callBoxTime = 15;
            dial1 = true;
            noDial1Local = false;
            localAreaCode = "";
            dialAreaCode = false;
            dialPrefix = "";

            talkListen = -1;

            twoLines = false;
            telQwikID = false;
            phoneDevice = "";
            serialCommPort = 0;
            serialCommPort2 = 0;

            tenantAccess = false;
            taRelayBoard = 0;
            taRelay = 0;
            taRelayLength = 0;
            usingCommonWires = false;
            switchConsole = false;

            tt33Station = 0;
            strQwikID = false;
            strAddr1 = "";
            strAddr2 = "";
            usingWelcomeButton = false;
            welcomeButtonLabel = "";

            usingSTRCallForward = false;
            strCallForwardLength = 0;
            usingSTRHandset = false;
            displaySTRMsgLED = false;
            blankDirOnLoad = false;

            strDoorRelease = false;
            strDoorReleaseB = 0;
            strDoorReleaseR = 0;
            strDoorReleaseL = 0;
            canTurnOnDoorMon = false;

            callForwarding = false;
            displayQwikCAM = false;
            logoFilename = "";
            logoLocation = false;

            usingVoIP = false;
            voipSipUser = "";
            voipSipPwd = "";
            voipAuthUser = "";
            voipEchoCancel = false;
            voipAGC = false;
            voipMicBoost = false;
            voipHandset = false;
            voipVolumeOut = 0;
            voipVolumeIn = 0;
            voipAudioOut = "";
            voipAudioIn = "";

            takePhotos = false;
            editNotes = false;
            lockDirectory = false;
        }

        /// <summary>
        /// Works out which entry this panel serves. It starts from the id stored in the registry,
        /// checks it against Entries, and writes any change back to the registry.
        /// </summary>
        private void CheckEntryId()
        {
            Int32 entryCount = 0;

            // A separate connection from the one LoadSettings opens. It is disposed before
            // LoadSettings runs its own query.
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // With location and inFolder null, WinRegistry reads the value under
                // GlobalClass.registryLoc. A missing key or value returns null, and then the id
                // already in GlobalClass.entryId is kept.
                object o = WinRegistry.GetRegistryKey("entryId", null, null);

                if (o != null)
                {
                    // The id is written back as a string, so this converts text such as "12" to
                    // 12. A non-numeric value throws FormatException, is logged below and skips
                    // all the checks that follow.
                    GlobalClass.entryId = Convert.ToInt32(o);
                }

                // With no entries at all, the id becomes 0 and that 0 is written to the registry.
                entryCount = GlobalClass.EntryCount();
                if (entryCount == 0)
                {
                    GlobalClass.entryId = 0;
                    WinRegistry.SetRegistryKey("entryId", GlobalClass.entryId.ToString(), null, null);
                }
                else if (entryCount == 1)
                {
                    // With exactly one entry, that row wins whatever the registry said. For
                    // example, a stored 7 and a single row with id 3 give entryId 3, and the
                    // registry is rewritten to "3". A matching id writes nothing.
                    SqlCommand cmd = new SqlCommand("Select entryId From Entries", cn);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    if (rdr.Read())
                    {
                        // GetInt16 requires entryId to be a smallint column; any other column type
                        // throws here and the change is logged.
                        if (GlobalClass.entryId != rdr.GetInt16(0))
                        {
                            GlobalClass.entryId = rdr.GetInt16(0);
                            WinRegistry.SetRegistryKey("entryId", GlobalClass.entryId.ToString(), null, null);
                        }
                    }
                    rdr.Close();
                    rdr.Dispose();
                    cmd.Dispose();
                }
                else
                {
                    // With several entries, a stored id that no longer exists is reset to 0, so
                    // the fallback below picks a new one.
                    if (GlobalClass.entryId > 0)
                    {
                        // COUNT returns an int, which is why GetInt32 reads its result while the
                        // id reads use GetInt16.
                        SqlCommand cmd = new SqlCommand("Select Count(entryId) From Entries Where entryId = @entryId", cn);
                        cmd.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        if (rdr.Read())
                        {
                            if (rdr.GetInt32(0) == 0)
                            {
                                GlobalClass.entryId = 0;
                            }
                        }
                        rdr.Close();
                        rdr.Dispose();
                        cmd.Dispose();
                    }

                    // Runs both when the stored id was not found in Entries and when it was 0 to
                    // begin with. A negative stored id, such as -1, passes neither test and is
                    // kept as it is.
                    if (GlobalClass.entryId == 0)
                    {
                        // The fallback is the lowest entryId whose cIndex is 0 or null. If no row
                        // matches, the id stays 0 and nothing is written.
                        SqlCommand cmd = new SqlCommand("Select entryId From Entries Where (cIndex = 0 Or cIndex Is Null) Order By entryId", cn);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        if (rdr.Read())
                        {
                            // Ordering by entryId makes the first row read the lowest qualifying
                            // id, and only that first row is used.
                            GlobalClass.entryId = rdr.GetInt16(0);
                            WinRegistry.SetRegistryKey("entryId", GlobalClass.entryId.ToString(), null, null);
                        }
                        rdr.Close();
                        rdr.Dispose();
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception exp)
            {
                // On any error the id keeps whatever value it had reached, and LoadSettings still
                // goes on to query with it.
                GlobalClass.Log("CheckEntryId Error - " + exp.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Returns true when at least one entry names this entry as its call-forwarding target with
        /// forwarding allowed. Errors give false.
        /// </summary>
        private bool CallForwardingAvailable()
        {
            bool available = false;

            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // 'True' is compared as a literal; if callForwardingAllowed is a bit column, SQL
                // Server converts it to 1. For example, if entries 4 and 9 both point at this
                // entry and only 9 allows forwarding, the count is 1 and the result is true.
                SqlCommand cmd = new SqlCommand("Select Count(entryId) From Entries Where callForwardingEntryId = @entryId And callForwardingAllowed = 'True'", cn);
                cmd.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    if (rdr.GetInt32(0) > 0)
                    {
                        available = true;
                    }
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception exp)
            {
                GlobalClass.Log("CallForwardingAvailable Error - " + exp.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return available;
        }

        /// <summary>
        /// Returns the first label row for this entry. If there is no row, the value is null, or an
        /// error occurs, it returns an empty string.
        /// </summary>
        private string GetWelcomeButtonLabel()
        {
            // This local shadows the welcomeButtonLabel property. Only the local is set here, and
            // the caller stores the returned value.
            string welcomeButtonLabel = "";

            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // The query has no ORDER BY. If an entry has several WelcomeButton rows, which one
                // is read first is not fixed by the query.
                SqlCommand cmd = new SqlCommand("Select buttonLabel From WelcomeButton Where entryId = @entryId", cn);
                cmd.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    if (rdr["buttonLabel"] != DBNull.Value)
                    {
                        welcomeButtonLabel = rdr["buttonLabel"].ToString();
                    }
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception exp)
            {
                GlobalClass.Log("GetWelcomeButtonLabel Error - " + exp.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return welcomeButtonLabel;
        }
    }
}
