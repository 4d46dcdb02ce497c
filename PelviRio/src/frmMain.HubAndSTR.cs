/*
 * Manages a resident's packages, creates the form's timers, saves the window size, and runs the
 * TCP link to the hub that drives the STR intercom devices. A login BackgroundWorker opens a
 * TcpClient to the hub. A second worker reads the stream and reports each chunk to
 * bgwHub_ProgressChanged, which appends it to hubBuffer. ParseHubData splits hubBuffer on
 * GlobalClass.termHub and hands each message to HandleHubData, which dispatches on its four-letter
 * command. Outgoing commands all go through SendStream, and closedByHub decides whether a dropped
 * link is retried. Device addresses and button settings are read from the STRDevices and Names
 * tables.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace PelviRio 
{
public partial class frmMain : System.Windows.Forms.Form
{

    /// <summary>
    /// Deletes the package in the first selected row once the user confirms, then refreshes the
    /// list. When that leaves no packages, it clears the package marker for the current residentId
    /// and turns off the message LED. With no row selected, SelectedItems[0] throws, and the catch
    /// only logs it.
    /// </summary>
    private void cmdDeletePackage_Click( object sender, EventArgs e )
    {
        DialogResult res;

        try
        {
            res = MessageBox.Show( this, "Are you sure you want to Delete this Package?", "PelviRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question );
            if( res == DialogResult.Yes )
            {
                // The database id sits in the fourth column (sub-item index 3). Text that is not a
                // number throws and is logged.
                long packageId = Convert.ToInt64( lstPackages.SelectedItems[0].SubItems[3].Text );
                // An id of 0 or less skips everything, including the queue update and the LED
                // change.
                if( packageId > 0 )
                {
                    GlobalClass.SQLExecute( "Delete From Packages Where id = " + packageId.ToString() + ";" );

                    // The Items.Count tests below run after this call, so they see the list as
                    // this call leaves it.
                    ShowPackages();

                    // The icon cleanup needs displayPackageIcon, but the LED step further down
                    // does not.
                    if( settings.displayPackageIcon )
                        if( lstPackages.Items.Count == 0 )
                        {
                            // The Resident is looked up by residentId. If none is found, the
                            // dictionary entry is still removed and the icon is still hidden.
                            Resident r = names.Find( delegate( Resident en ) { return en.resId == residentId; } );
                            if( r != null )
                                r.package = false;
                            packages.Remove( residentId );
                            this.picPackage.Visible = false;
                        }

                    this.picDirectory.Invalidate();

                    UpdateQueue( "PackagesR", residentId, packageId );

                    // The LED is switched off only when no package is left for the resident, not
                    // after every deletion.
                    if( lstPackages.Items.Count == 0 )
                        if( settings.displaySTRMsgLED )
                            STRCheckForMsgLED( residentId, false );
                }
            }

            return;
        }
        catch( Exception err )
        {
            GlobalClass.Log( "cmdDeletePackage_Click Error - " + err.Message );
        }
    }
    
    /// <summary>
    /// Picks up the selected package. When a signature is required, PackageSignature handles it;
    /// otherwise SelPickUp runs with an empty signature and refreshes the list. A missing selection
    /// or a non-numeric id is logged.
    /// </summary>
    private void cmdSelPickUp_Click( object sender, EventArgs e )
    {
        try
        {
            long packageId = Convert.ToInt64( lstPackages.SelectedItems[0].SubItems[3].Text );
            if( settings.requireSignature )
                PackageSignature( packageId, true );
            else
                SelPickUp( packageId, "", true );

            return;
        }
        catch( Exception err )
        {
            GlobalClass.Log( "cmdSelPickUp_Click Error - " + err.Message );
        }
    }

    /// <summary>
    /// Stamps a package as picked up, sends the "PackagesU" queue update and writes a DBLog entry
    /// with the signature text. The LED is switched off only when lstPackages is empty. With
    /// showPackages false the list is not refreshed first, so that test sees the list as it stood
    /// before this pickup.
    /// </summary>
    public void SelPickUp( long packageId, string signature, bool showPackages )
    {
        try
        {
            // GetDate() takes the pickup time from the SQL Server clock, not from this PC's clock.
            GlobalClass.SQLExecute( "Update Packages Set pickUpDate = GetDate() Where id = " + packageId.ToString() + ";" );

            if( showPackages )
                ShowPackages();

            UpdateQueue( "PackagesU", residentId, packageId );

            DBLog( residentId, "Package Pickup", packageId.ToString(), signature );

            if( lstPackages.Items.Count == 0 )         // all packages were picked up, turn off msg LED
                if( settings.displaySTRMsgLED )
                    STRCheckForMsgLED( residentId, false );

            return;
        }
        catch( Exception err )
        {
            GlobalClass.Log( "SelPickUp Error - " + err.Message );
        }
    }

    /// <summary>
    /// Creates every System.Timers.Timer the form uses and wires its Elapsed handler. Only
    /// tmrHubTest and tmrAMTest start running here; the others stay disabled until other code
    /// enables them. Timers given no Interval here keep the 100 ms default until it is set
    /// elsewhere. Elapsed runs on a thread-pool thread, because no SynchronizingObject is set.
    /// </summary>
    private void SetupTimers()
    {
        tmrRelay = new System.Timers.Timer();
        tmrRelay.Elapsed += new ElapsedEventHandler( TimerRelay );

        tmrPhoto = new System.Timers.Timer();
        tmrPhoto.Elapsed += new ElapsedEventHandler( TimerPhoto );

        tmrPhoneRing = new System.Timers.Timer();
        tmrPhoneRing.Elapsed += new ElapsedEventHandler( TimerPhoneRing );
        // Intervals are in milliseconds; for example, 6500 is 6.5 seconds between ring events.
        tmrPhoneRing.Interval = 6500;

        tmrSTRCallDown = new System.Timers.Timer();
        tmrSTRCallDown.Elapsed += new ElapsedEventHandler( TimerSTRCallDown );
        tmrSTRCallDown.Interval = 5000;

        tmrCallDownSound = new System.Timers.Timer();
        tmrCallDownSound.Elapsed += new ElapsedEventHandler( TimerCallDownSound );
        tmrCallDownSound.Interval = 3000;

        tmrMaxCallLen = new System.Timers.Timer();
        tmrMaxCallLen.Elapsed += new ElapsedEventHandler( TimerMaxCallLen );

        tmrCall = new System.Timers.Timer();
        tmrCall.Elapsed += new ElapsedEventHandler( TimerCall );
        tmrCall.Interval = 5000;

        tmrHubReconnect = new System.Timers.Timer();
        tmrHubReconnect.Elapsed += new ElapsedEventHandler( TimerHubReconnect );
        // Fifteen seconds between reconnect attempts. TimerHubReconnect turns the timer off on
        // each tick, so it fires once per arming.
        tmrHubReconnect.Interval = 15000;

        tmrHubTest = new System.Timers.Timer();
        tmrHubTest.Elapsed += new ElapsedEventHandler( TimerHubTest );
        tmrHubTest.Interval = 60000;
        // Enabled at once: every 60 seconds TimerHubTest sends PING while the hub socket reports
        // connected.
        tmrHubTest.Enabled = true;

        tmrSTRLineActive = new System.Timers.Timer();
        tmrSTRLineActive.Elapsed += new ElapsedEventHandler( TimerSTRLineActive );
        // A 500 ms tick gives a one-second on/off blink cycle through TimerSTRLineActive.
        tmrSTRLineActive.Interval = 500;

        tmrWaveRepeat = new System.Timers.Timer();
        tmrWaveRepeat.Elapsed += new ElapsedEventHandler( TimerWaveRepeat );

        tmrError = new System.Timers.Timer();
        tmrError.Elapsed += new ElapsedEventHandler( ErrorTimer );
        tmrError.Interval = 500;

        tmrDatabase = new System.Timers.Timer();
        tmrDatabase.Elapsed += new ElapsedEventHandler( DatabaseTimer );
        tmrDatabase.Interval = 60000;

        tmrAMReconnect = new System.Timers.Timer();
        tmrAMReconnect.Elapsed += new ElapsedEventHandler( TimerAMReconnect );
        tmrAMReconnect.Interval = 60000;

        tmrAMTest = new System.Timers.Timer();
        tmrAMTest.Elapsed += new ElapsedEventHandler( TimerAMTest );
        tmrAMTest.Interval = 60000;
        tmrAMTest.Enabled = true;

        tmrSTRCallTimer = new System.Timers.Timer();
        tmrSTRCallTimer.Elapsed += new ElapsedEventHandler( STRCallTimer );

        tmrDeliveryButton = new System.Timers.Timer();
        tmrDeliveryButton.Elapsed += new ElapsedEventHandler( DeliveryButtonTimer );
        tmrDeliveryButton.Interval = 5000;

        tmrVoIPCallDown = new System.Timers.Timer();
        tmrVoIPCallDown.Elapsed += new ElapsedEventHandler( TimerVoIPCallDown );
        tmrVoIPCallDown.Interval = 5000;
    
        tmrWeatherDisplayClose = new System.Timers.Timer();
        tmrWeatherDisplayClose.Elapsed += new ElapsedEventHandler( TimerWeatherDisplayClose );
        tmrWeatherDisplayClose.Interval = 60000;

        tmrWeather = new System.Timers.Timer();
        tmrWeather.Elapsed += new ElapsedEventHandler( TimerWeather );

        tmrHoldButton = new System.Timers.Timer();
        tmrHoldButton.Elapsed += new ElapsedEventHandler( HoldButtonTimer );
        tmrHoldButton.Interval = 300;
    
        tmrDirScroll = new System.Timers.Timer();
        tmrDirScroll.Elapsed += new ElapsedEventHandler( DirScrollTimer );
        tmrDirScroll.Interval = 50;

        tmrUrgent = new System.Timers.Timer();
        tmrUrgent.Elapsed += new ElapsedEventHandler( TimerUrgent );
        tmrUrgent.Interval = 5000;

        tmrModemData = new System.Timers.Timer();
        tmrModemData.Elapsed += new ElapsedEventHandler( TimerModemData );
        tmrModemData.Interval = 50;

        tmrQRCode = new System.Timers.Timer();
        tmrQRCode.Elapsed += new ElapsedEventHandler( TimerQRCode );
        tmrQRCode.Interval = 500;

        tmrClean = new System.Timers.Timer();
        tmrClean.Elapsed += new ElapsedEventHandler( TimerCleanScreen );
        tmrClean.Interval = 30000;

        tmrVikingBox = new System.Timers.Timer();
        tmrVikingBox.Elapsed += new ElapsedEventHandler( TimerVikingBox );
    }


#region RESIZE EVENTS AND HANDLERS

    /// <summary>
    /// Saves the "main" window size after the user finishes dragging the edges or moving the
    /// window.
    /// </summary>
    private void frmMain_ResizeEnd(object sender, EventArgs e)
    {
        SaveWindowSize( "main" );
    }

    /// <summary>
    /// Maximize and restore from the caption buttons or the system menu do not end in the
    /// drag-resize loop that raises ResizeEnd, so they are caught here. base.WndProc runs first, so
    /// the window has already changed state when the size is saved.
    /// </summary>
    protected override void WndProc( ref Message m )
    {
        base.WndProc( ref m );

        if( m.Msg == WM_SYSCOMMAND )
        {
            if( m.WParam == new IntPtr( SC_MAXIMIZE ) || m.WParam == new IntPtr( SC_RESTORE ) )
                SaveWindowSize( "main" );
        }

        return;
    }

#endregion


#region STR COMMUNICATION

    /// <summary>
    /// Returns the hex address pair of the resident's first device (lowest id) on the given button.
    /// Both outputs are preset to empty strings, so they stay empty when there is no row or the
    /// query fails.
    /// </summary>
    private void STRGetDeviceAddress( long resId, int button, out string strAddr1, out string strAddr2 )
    {
        string          sql;
        SqlDataReader   r;

        strAddr1 = "";
        strAddr2 = "";

        sql = "Select Top 1 strAddr1, strAddr2 From STRDevices Where resId = " + resId.ToString() + " And button = " + button.ToString() + " Order By id";

        using( SqlConnection sqlcn = new DatabaseConnection().cn )
        {
            try
            {
                SqlCommand cmd = new SqlCommand( sql, sqlcn );
                r = cmd.ExecuteReader();
                if( r.Read() )
                {
                    // GetString throws on a NULL column. If strAddr2 is NULL, strAddr1 has already
                    // been filled in while strAddr2 stays empty, and the error is logged.
                    strAddr1 = r.GetString( 0 );
                    strAddr2 = r.GetString( 1 );
                }

                r.Close();
                r.Dispose();
                cmd.Dispose();
                return;
            }
            catch( Exception err )
            {
                GlobalClass.Log( "STRGetDeviceAddress Error - " + err.Message );
            }
        }
    }

    /// <summary>
    /// Finds the resident that owns the device at an address pair, or 0 if there is none. A row
    /// whose button has type "S" for that resident wins at once. A row with a NULL button is taken
    /// but the search goes on, so a later "S" row, or a later NULL row, replaces it.
    /// </summary>
    private long STRGetResidentID( long addr1, long addr2 )
    {
        string          sql, s1, s2;
        int             button;
        long            resId = 0;

        // Format "X" gives uppercase hex with no padding (255 becomes "FF", 16 becomes "10").
        // Stored strAddr values must be in the same form to match.
        s1 = addr1.ToString( "X" );
        s2 = addr2.ToString( "X" );

        sql = "Select STRDevices.resId, STRDevices.button, Names.button1Type, Names.button2Type, Names.button3Type From Names INNER JOIN STRDevices ON STRDevices.resId = Names.ID Where STRDevices.strAddr1 = '" + s1 + "' And STRDevices.strAddr2 = '" + s2 + "'";

        using( SqlConnection sqlcn = new DatabaseConnection().cn )
        {
            try
            {
                SqlCommand cmd = new SqlCommand( sql, sqlcn );
                SqlDataReader r = cmd.ExecuteReader();
                while( r.Read() )
                {
                    button = 0;
                    if( r["button"] != System.DBNull.Value )
                    {
                        button = Convert.ToInt32( r["button"] );
                        // The type column is chosen by the row's button number; for example,
                        // button 2 reads button2Type. A button outside 1 to 3 names a column that
                        // is not selected, so the reader throws. The catch logs it and returns the
                        // resId found so far.
                        if( r["button" + button.ToString() + "Type"].ToString() == "S" )
                        {
                            resId = r.GetInt64( 0 );
                            break;
                        }
                    }
                    else
                    {
                        resId = r.GetInt64( 0 );
                    }
                }

                r.Close();
                r.Dispose();
                cmd.Dispose();
            }
            catch( Exception err )
            {
                GlobalClass.Log( "STRGetResidentID Error - " + err.Message );
            }
        }

        return resId;
    }

    /// <summary>
    /// Reads the open-voice-on-call flag for a resident's button. When button is 0 or less, the
    /// button is first taken from the resident's STRDevices row that matches the address pair. The
    /// result is false when no row matches, when the button is NULL, or when the query fails,
    /// including a NULL flag column.
    /// </summary>
    private bool STROpenVoiceOnCall( long resId, int button, long addr1, long addr2 )
    {
        string s1, s2, sql;
        bool openVoiceOnCall = false;

        using( SqlConnection sqlcn = new DatabaseConnection().cn )
        {
            try
            {
                if( button > 0 )
                {
                    sql = "Select strOpenVoiceOnCall" + button.ToString() + " From Names Where id = " + resId.ToString();

                    SqlCommand cmd = new SqlCommand( sql, sqlcn );
                    SqlDataReader r = cmd.ExecuteReader();
                    if( r.Read() )
                        openVoiceOnCall = r.GetBoolean( 0 );

                    r.Close();
                    r.Dispose();
                    cmd.Dispose();
                }
                else
                {
                    // The addresses are turned into unpadded uppercase hex, the same form
                    // STRGetResidentID uses, to match the stored strings.
                    s1 = addr1.ToString( "X" );
                    s2 = addr2.ToString( "X" );

                    sql = "Select STRDevices.button, Names.strOpenVoiceOnCall1, Names.strOpenVoiceOnCall2, Names.strOpenVoiceOnCall3 From Names INNER JOIN STRDevices ON STRDevices.resId = Names.ID Where STRDevices.resId = " + resId.ToString() + " And STRDevices.strAddr1 = '" + s1 + "' And STRDevices.strAddr2 = '" + s2 + "'";

                    SqlCommand cmd = new SqlCommand( sql, sqlcn );
                    SqlDataReader r = cmd.ExecuteReader();
                    if( r.Read() )
                    {
                        if( r["button"] != System.DBNull.Value )
                        {
                            button = Convert.ToInt32( r["button"] );
                            // For example, a stored button of 3 selects strOpenVoiceOnCall3 from
                            // the joined Names row.
                            openVoiceOnCall = Convert.ToBoolean( r["strOpenVoiceOnCall" + button.ToString()] );
                        }
                    }

                    r.Close();
                    r.Dispose();
                    cmd.Dispose();
                }
            }
            catch( Exception err )
            {
                GlobalClass.Log( "STROpenVoiceOnCall Error - " + err.Message );
            }
        }
        return openVoiceOnCall;
    }



    /// <summary>
    /// Starts an STR call by sending CALL with both address pairs in decimal and the call type. A
    /// caller that sets strCallMultiNum to -1 beforehand arms multi-device calling: -1 becomes 1,
    /// and any other value becomes 0. Each later On Call status then moves on to the next device of
    /// the resident.
    /// </summary>
    private void STRMakeCall( long fromAddr1, long fromAddr2, long toAddr1, long toAddr2, int callType, bool usingSTRCallForward, int button )
    {
        if( strCallMultiNum == -1 )
            strCallMultiNum = 1;
        else
            strCallMultiNum = 0;
        
        // Call forwarding runs only when it is enabled, has a positive length, and STRForwardCall
        // accepts the button. Turning the timer off before setting the interval and turning it
        // back on restarts the countdown; for example, a length of 20 gives 20000 ms.
        if( usingSTRCallForward && settings.strCallForwardLength > 0F )
        {
            if( STRForwardCall( button ) )
            {
                tmrSTRCallTimer.Enabled = false;
                tmrSTRCallTimer.Interval = settings.strCallForwardLength * 1000;
                tmrSTRCallTimer.Enabled = true;
            }
        }

        // Call type 2 marks the call as an emergency. STRStatusReceived reads this flag when the
        // call reaches On Call.
        if( callType == 2 )
            strEmergencyCall = true;
        else
            strEmergencyCall = false;

        SendStream( "CALL " + fromAddr1.ToString() + GlobalClass.sepChar + fromAddr2.ToString() + GlobalClass.sepChar + toAddr1.ToString() + GlobalClass.sepChar + toAddr2.ToString() + GlobalClass.sepChar + callType.ToString() );
    }

    /// <summary>
    /// Starts a hub connection if the socket is not connected. closedByHub is cleared first, so a
    /// later drop re-arms the reconnect timer. If the login worker is still busy, a retry is
    /// scheduled for 15 seconds later instead of starting a second attempt. The status header is
    /// redrawn on every path.
    /// </summary>
    private void ConnectToHub()
    {
        closedByHub = false;

        if( !tcpHub.Connected )
        {
            if( bgwLogin.IsBusy )
            {
                tmrHubReconnect.Enabled = true;
                ErrorReceived();
            }
            else
            {
                try
                {
                    bgwLogin.RunWorkerAsync();
                }
                catch( Exception err )
                {
                    GlobalClass.Log( "ConnectToHub Error - " + err.Message );
                }
            }
        }

        SetHubStatus();
   }

    /// <summary>
    /// The TcpClient constructor connects synchronously, so the attempt runs on the worker thread.
    /// On failure, tcpHub keeps its previous object, and the completion handler sees it as not
    /// connected. Timeout and refused-connection messages are not logged; other errors are.
    /// </summary>
    private void bgwLogin_DoWork( object sender, DoWorkEventArgs e )
    {
        try
        {
            tcpHub = new TcpClient( GlobalClass.sqlServer, GlobalClass.hubPort );
        }
        catch( Exception err )
        {
            if( !err.Message.StartsWith( "A connection attempt failed because the connected party did not properly respond", StringComparison.Ordinal ) )
                if( !err.Message.StartsWith( "No connection could be made because the target machine actively refused it", StringComparison.Ordinal ) )
                    GlobalClass.Log( "bgwLogin_DoWork Error - " + err.Message );
        }
    }

    /// <summary>
    /// Runs when the login worker finishes. On success, the network stream is saved in hubStream
    /// for SendStream and handed to the reader worker. Otherwise the 15-second reconnect timer is
    /// armed and the error display is updated.
    /// </summary>
    private void bgwLogin_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
    {
        if( tcpHub.Connected )
        {
            try
            {
                hubStream = tcpHub.GetStream();
                bgwHub.RunWorkerAsync( hubStream );
            }
            catch( Exception err )
            {
                GlobalClass.Log( "bgwLogin_RunWorkerCompleted Error - " + err.Message );
            }
        }
        else
        {
            tmrHubReconnect.Enabled = true;
            ErrorReceived();
        }

        SetHubStatus();
    }



    /// <summary>
    /// Runs on a thread-pool thread. The timer turns itself off to make it one-shot. BeginInvoke
    /// then queues ConnectToHub on the form's thread, where the workers are started and controls
    /// are redrawn.
    /// </summary>
    private void TimerHubReconnect( object source, ElapsedEventArgs e )
    {
        tmrHubReconnect.Enabled = false;
        this.BeginInvoke( (EventHandler) delegate { ConnectToHub(); } );
    }

    /// <summary>
    /// Blocking read loop on the hub stream. It ends when Read throws (for example, after
    /// CloseStream closes the stream) or returns 0 bytes because the hub closed the connection.
    /// Each chunk is decoded as UTF-8 and passed on through ReportProgress. A chunk may hold part
    /// of a message or several messages, which is why hubBuffer exists.
    /// </summary>
    private void bgwHub_DoWork( object sender, DoWorkEventArgs e )
    {
        UTF8Encoding encoding = new UTF8Encoding();
        byte[] readBuffer = new byte[4096];
        int numberOfBytesRead;
        string passedData;

        NetworkStream ns = e.Argument as NetworkStream;

        while( true )
        {
            numberOfBytesRead = 0;
            try
            {
                numberOfBytesRead = ns.Read( readBuffer, 0, 4096 );
            }
            catch
            {
                break;
            }

            if( numberOfBytesRead == 0 )
                break;

            passedData = encoding.GetString( readBuffer, 0, numberOfBytesRead );
            bgwHub.ReportProgress( 0, passedData );
        }
    }

    /// <summary>
    /// Appends the chunk and parses. Text after the last terminator stays in hubBuffer until more
    /// data arrives.
    /// </summary>
    private void bgwHub_ProgressChanged( object sender, ProgressChangedEventArgs e )
    {
        hubBuffer.Append( Convert.ToString( e.UserState ) );
        ParseHubData();
    }

    /// <summary>
    /// Closes the stream and client after the read loop ends. The reconnect timer is re-armed only
    /// when the hub did not send DISC, so a session taken over elsewhere is not fought over.
    /// </summary>
    private void bgwHub_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
    {
        try
        {
            this.hubStream.Close();
            this.tcpHub.Close();
        }
        catch( Exception err )
        {
            GlobalClass.Log( "bgwHub_RunWorkerCompleted Error - " + err.Message );
        }

        SetHubStatus();

        if( !closedByHub )
            tmrHubReconnect.Enabled = true;    // try to reconnect

        ErrorReceived();
    }

    /// <summary>
    /// Pulls every complete message out of hubBuffer. For a buffer holding "PING", the terminator,
    /// "STAT 1", the terminator and then "AC", it dispatches "PING" and "STAT 1" and leaves "AC"
    /// for the next chunk.
    /// </summary>
    private void ParseHubData()
    {
        int         i = 0;
        string      strData = "";

        try
        {
            i = hubBuffer.ToString().IndexOf( GlobalClass.termHub );
            while( i > -1 )
            {
                if( i == 0 )
                    strData = "";
                else
                    strData = hubBuffer.ToString().Substring( 0, i );

                // Both branches drop the same characters: the message plus its terminator. The
                // first branch covers a buffer that ends exactly at the terminator.
                if( hubBuffer.Length == i + GlobalClass.termHub.Length )
                    this.hubBuffer.Remove( 0, hubBuffer.Length );
                else
                    this.hubBuffer.Remove( 0, i + GlobalClass.termHub.Length );

                // Back-to-back terminators give empty messages, which are skipped. Invoke is
                // synchronous, so HandleHubData uses strData before the next pass overwrites it.
                if( strData != "" )
                    this.Invoke( (EventHandler) delegate { HandleHubData( strData ); } );

                if( hubBuffer.Length > 0 )
                    i = hubBuffer.ToString().IndexOf( GlobalClass.termHub );
                else
                    i = -1;
            }
        }
        catch( Exception err )
        {
            GlobalClass.Log( "ParseHubData Error - " + err.Message );
        }
    }
      

    /// <summary>
    /// Dispatches one hub message. The first four characters, uppercased, are the command, and the
    /// text from index 5 onward is its data; the character at index 4 separates them. A message
    /// shorter than four characters, or an unknown command, matches no case and is ignored.
    /// </summary>
    private void HandleHubData( string strData )
    {
        string cmd = "";
        string data = "";

        try
        {
            if( strData.Length >= 4 )
            {
                cmd = strData.Substring( 0, 4 );
                cmd = cmd.ToUpper();
            }
            if( strData.Length > 5 )
                data = strData.Substring( 5 );

            switch( cmd )
            {
                // Login handshake: the hub's CONN is answered with this entry's id, an ENTR reply
                // of "true" is answered with the password, and any other ENTR reply stops the
                // handshake.
                case "CONN":            // conn
                    SendStream( "ENTR " + GlobalClass.entryId.ToString() );
                    break;

                case "ENTR":            // entr
                    if( data == "true" )
                        SendStream( "PASS " + GlobalClass.sqlPwd );
                    break;

                case "PASS":            // pass
                    break;

                case "DISC":            // disc - connection closed by hub
                    // Set before the stream is closed, so bgwHub_RunWorkerCompleted will not arm
                    // the reconnect timer.
                    closedByHub = true;

                    CloseStream();

                    GlobalClass.Log( "CloseStream - Entry ID logged in from a different location" );
                    ErrorReceived();
                    break;

                case "STAT":            // stat - device status
                    // The status data is a separated list of byte values, turned into the array
                    // that STRStatusReceived indexes.
                    STRStatusReceived( StringToByteArray( data ) );
                    break;

                case "ACTI":            // acti - active call addr
                    STRSetActiveAddr( data );
                    break;

                case "FAUL":            // faul - device call fault
                    STRFaultReceived( data );
                    break;
 
                case "PANL":            // panl - panel
                    STRPanelCallData( data );
                    break;

                case "CALD":            // cald - call downs
                    STRCallDownData( data, false, false );
                    break;

                case "CALP":            // calp - priority call downs
                    STRCallDownData( data, true, false );
                    break;

                case "CALT":            // calt - tt33 call downs
                    STRCallDownData( data, false, true );
                    break;

                case "QWIK":            // qwik - qwik id status
                    STRUpdateQwikIDStatus();
                    break;
        
                case "DOOR":            // door
                    STRDoorRelase();
                    break;

                case "INPU":            // inpu - input call downs
                    STRInputCallData( data, false );
                    break;
        
                case "INPP":            // inpp - input priority call downs
                    STRInputCallData( data, true );
                    break;
        
                case "ACKC":            // ackc - input call acknowledged
                    // The data must be a whole number; anything else throws and is logged by the
                    // catch below.
                    STRInputCallAcknowledged( Convert.ToInt64( data ) );
                    break;
        
                case "CLOS":            // clos - input call closed
                    STRInputCallClosed( Convert.ToInt64( data ) );
                    break;

                case "ACKI":            // acki - inovonics input call acknowledged
                    InovonicsInputCallAcknowledged( Convert.ToInt64( data ) );
                    break;
        
                case "TRAN":            // tran - str net online/offline
                    // Network and error-count reports are ignored unless the matching feature (STR
                    // or Inovonics) is enabled in this client.
                    if( !settings.usingSTR )
                        break;

                    strTranStatus = data.ToLower();
                    ErrorReceived();
                    break;
        
                case "DERR":            // derr - str device error count
                    if( !settings.usingSTR )
                        break;
                    
                    strDeviceErrCount = Convert.ToInt32( data );
                    ErrorReceived();
                    break;
        
                case "IERR":            // ierr - inovonics device error count
                    if( !usingInovonics )
                        break;
                    
                    inovonicsDeviceErrCount = Convert.ToInt32( data );
                    ErrorReceived();
                    break;
        
                case "UPDE":            // upde - update settings
                    UpdateSettings();
                    break;
        
                case "INVR":            // invr - inovonics net online/offline
                    if( !usingInovonics )
                        break;
                    
                    inovonicsNetStatus = data.ToLower();
                    ErrorReceived();
                    break;

                case "IN2U":            // in2u - inovonics input call downs
                    InovonicsInputCallData( data, false );
                    break;
        
                case "IN2P":            // in2p - inovonics input priority call downs
                    InovonicsInputCallData( data, true );
                    break;

                case "PING":            // ping - test response
                    break;
            }
        }
        catch( Exception err )
        {
            GlobalClass.Log( "HandleHubData Error - " + err.Message );
        }
    }

    /// <summary>
    /// Splits data on GlobalClass.sepChar and converts each part to a byte from 0 to 255; for
    /// example, parts 5, 0 and 3 give {5, 0, 3}. The array is sized before the conversion. On a bad
    /// or too-large part the error is logged and the array is returned with zeros from that part
    /// onward; for example, 5, x, 3 gives {5, 0, 0}.
    /// </summary>
    private byte[] StringToByteArray( string data )
    {
        string[] sa;
        byte[] br;

        sa = data.Split( GlobalClass.sepChar );
        br = new byte[sa.Length];

        try
        {
            for( int i = 0; i < sa.Length; i++ )
                br[i] = Convert.ToByte( sa[i] );
        }
        catch( Exception err )
        {
            GlobalClass.Log( "StringToByteArray Error - " + err.Message );
        }

        return br;
    }

    /// <summary>
    /// Sends one command, ending in GlobalClass.termHub, which the hub's parser splits on. True
    /// means only that the bytes were written and flushed. Any failure, including having no stream
    /// yet, is logged, closes the stream and returns false.
    /// </summary>
    public bool SendStream( string sendData )
    {
        UTF8Encoding encoding = new UTF8Encoding();
        byte[] br;

        try
        {
            br = encoding.GetBytes( sendData + GlobalClass.termHub );
            hubStream.Write( br, 0, br.Length );
            hubStream.Flush();
            return true;
        }
        catch( Exception err )
        {
            GlobalClass.Log( "SendStream Error - " + err.Message );

            CloseStream();

            return false;
        }
    }

    /// <summary>
    /// Closes only the stream. That makes the blocked Read in bgwHub_DoWork throw, and the worker's
    /// completion handler then closes tcpHub and decides whether to reconnect.
    /// </summary>
    private void CloseStream()
    {
        try
        {
            hubStream.Close();
        }
        catch( Exception err )
        {
            GlobalClass.Log( "CloseStream Error - " + err.Message );
        }

        SetHubStatus();
    }
        

    /// <summary>
    /// Runs on a thread-pool thread every 60 seconds. A failed PING write goes through SendStream's
    /// close path, which leads to a reconnect unless the hub had sent DISC.
    /// </summary>
    private void TimerHubTest( object source, ElapsedEventArgs e )
    {
        if( tcpHub.Connected )
            SendStream( "PING" );
    }

    /// <summary>
    /// Handles the active-call address pair. Both values are stored even when they are -1. The pair
    /// -1 and -1 means no active call: the blink timer stops, the indicator is hidden and the
    /// emergency flag is cleared. Any other pair starts the 500 ms blink. Data without a separator
    /// makes sa[1] throw, which is logged.
    /// </summary>
    private void STRSetActiveAddr( string data )
    {
        string[] sa;
        long addr1, addr2;

        try
        {
            sa = data.Split( GlobalClass.sepChar );
            addr1 = Convert.ToInt64( sa[0] );
            addr2 = Convert.ToInt64( sa[1] );
            strActiveCallAddr1 = addr1;
            strActiveCallAddr2 = addr2;

            if( addr1 == -1 && addr2 == -1 )
            {
                tmrSTRLineActive.Enabled = false;
                picDirHeader.Invalidate();
                strEmergencyCall = false;
                picSTRLineActive.Visible = false;
                picCallerID.Invalidate();
            }
            else
            {
                tmrSTRLineActive.Enabled = true;
                picSTRLineActive.Visible = true;
                picCallerID.Invalidate();
            }
        }
        catch( Exception err )
        {
            GlobalClass.Log( "STRSetActiveAddr Error - " + err.Message );
        }
    }

#endregion


#region STR MANAGEMENT

    /// <summary>
    /// Acts on a device status packet. Byte 2 holds the state, and for Busy, bytes 3 and 4 hold an
    /// address pair. Status-box changes apply only when cCall is "S" and pnlStatus is showing.
    /// States 5 and above 6 are ignored, and an array shorter than three bytes throws and is
    /// logged.
    /// </summary>
    private void STRStatusReceived( byte[] br )
    {
        try
        {
            switch( br[2] )
            {
                case 0:             // Ready/Idle
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                        {
                            CloseStatusBox();
                            tmrSTRCallTimer.Enabled = false;
                        }
                    // Idle ends the call: the queue entry is removed and the Qwik ID status is
                    // reset with -1, -1 and false.
                    RemoveCallFromQueue();
                    STRUpdateQwikIDStatus( -1, -1, false );
                    break;

                case 1:
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                            if( settings.usingSTRHandset )
                            {
                                lblStatus.Text = language.GetText( 35 );
                                picHandset.Visible = true;

                                if( settings.voicePrompts )
                                {
                                    PlaySound( "16.wav", true );
                                }
                            }
                    break;

                case 2:             // Ringing
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                            if( settings.usingSTRHandset )
                                picHandset.Visible = false;

                    tmrCallDownSound.Enabled = false;
                    break;

                case 3:             // On Call
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                        {
                            lblStatus.Text = language.GetText( 27 );    // On Call
 
                            if( settings.voicePrompts )
                            {
                                PlaySound( "20.wav", true );
                            }
                        }

                    // Multi-device chaining: STRMakeCall sets the counter to 1, so the first On
                    // Call raises it to 2 and the second device is called, the next On Call raises
                    // it to 3, and so on. STRCheckForAnotherDeviceToCall sets it to 0 once there
                    // are no devices left.
                    if( strCallMultiNum > 0 )
                    {
                        strCallMultiNum += 1;
                        STRCheckForAnotherDeviceToCall( strCallMultiResId, strCallMultiButton );
                    }

                    // An emergency call (call type 2 in STRMakeCall) updates the Qwik ID status
                    // with the active address pair and closes the status box as soon as it is
                    // answered.
                    if( strEmergencyCall )
                    {
                        STRUpdateQwikIDStatus( strActiveCallAddr1, strActiveCallAddr2, true );
 
                        if( cCall == "S" )
                            if( pnlStatus.Visible )
                            {
                                CloseStatusBox();
                                tmrSTRCallTimer.Enabled = false;
                            }
                    }
                    break;

                case 4:             // Busy
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                        {
                            CloseStatusBox();
                            tmrSTRCallTimer.Enabled = false;
                        }
                    // Busy passes the two address bytes from the packet, widened to long, to the
                    // Qwik ID status.
                    STRUpdateQwikIDStatus( br[3], br[4], true );
                    break;

                case 6:             // Privacy
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                        {
                            CloseStatusBox();
                            tmrSTRCallTimer.Enabled = false;
                        }
                    break;
            }
        }
        catch( Exception err )
        {
            GlobalClass.Log( "STRStatusReceived Error - " + err.Message );
        }
    }

    /// <summary>
    /// Cancels the current STR call by stopping the call-forward timer and sending CANC. The
    /// multi-device counters are reset, so a later On Call status does not call another device.
    /// </summary>
    private void STRCancelCall( bool stopWavPlayer )
    {
        if( stopWavPlayer )
            sPlayer.Stop();
        
        tmrSTRCallTimer.Enabled = false;
        SendStream( "CANC" );

        strCallMultiNum = 0;
        strCallMultiButton = 0;
        strCallMultiResId = 0;
    }

    /// <summary>
    /// Only asks for a repaint of whichever header is showing: the welcome picture first, otherwise
    /// the directory header.
    /// </summary>
    private void SetHubStatus()
    {
        if( picWelcome.Visible )
            picWelcome.Invalidate();
        else if( picDirHeader.Visible )
            picDirHeader.Invalidate();
    }

    /// <summary>
    /// Runs on a thread-pool thread. It flips strLineActive between 0 and 1 on each 500 ms tick and
    /// redraws both controls, giving the line-active blink.
    /// </summary>
    private void TimerSTRLineActive( object source, ElapsedEventArgs e )
    {
        if( strLineActive == 0 )
            strLineActive = 1;
        else
            strLineActive = 0;

        picDirHeader.Invalidate();
        picSTRLineActive.Invalidate();
    }

    /// <summary>
    /// Acts on a numeric fault code from the hub. Codes 3 to 6 cancel the call and remove it from
    /// the queue. Codes 4 and 5 also show a red message and play a sound in the status box, while 3
    /// and 6 close the box. All other codes are ignored, and non-numeric data is logged.
    /// </summary>
    private void STRFaultReceived( string data )
    {
        try
        {
            switch( Convert.ToInt32( data ) )
            {
                case 1:     // invalid device
                    break;

                case 2:     // service exception
                    break;

                case 3:     // multiple calls
                    STRCancelCall( true );
                    RemoveCallFromQueue();
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                            CloseStatusBox();
                    break;

                case 4:     // invalid stationapt
                    STRCancelCall( true );
                    RemoveCallFromQueue();
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                        {
                            lblStatus.Text = "STR PC Phone device does not exist or connection fault.";
                            lblStatus.ForeColor = Color.Red;
                            PlaySound( "invalid.wav", false );
                        }
                    break;

                case 5:     // invalid apt
                    STRCancelCall( true );
                    RemoveCallFromQueue();
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                        {
                            lblStatus.Text = "STR Apartment device does not exist or connection fault.";
                            lblStatus.ForeColor = Color.Red;
                            PlaySound( "invalid.wav", false );
                        }
                    break;

                case 6:
                    STRCancelCall( true );
                    RemoveCallFromQueue();
                    if( cCall == "S" )
                        if( pnlStatus.Visible )
                            CloseStatusBox();
                    break;

                case 7:     // primary device was not available
                    break;

                case 8:     // no stations available for the slave device to be connected to
                    break;

                case 9:     // primary device needs to use the serial connection
                    break;

                case 10:    // no more queues are available on a voice card
                    break;
            }
        }
        catch( Exception err )
        {
            GlobalClass.Log( "STRFaultReceived Error - " + err.Message );
        }
        return;
    }

    /// <summary>
    /// Calls the strCallMultiNum-th device of a resident's button, ordered by id. The query returns
    /// the first N rows, and only the N-th is used; its hex text is turned into numbers (for
    /// example, "1A" becomes 26). If there are fewer than N rows, or the query fails early, the
    /// counter is reset to 0 and chaining stops.
    /// </summary>
    private void STRCheckForAnotherDeviceToCall( long resId, int button )
    {
        string sql, s1, s2;
        int count = 0;

        sql = "Select Top " + strCallMultiNum.ToString() + " strAddr1, strAddr2 From STRDevices Where resId = " + resId.ToString() + " And button = " + button.ToString() + " Order By id";

        using( SqlConnection sqlcn = new DatabaseConnection().cn )
        {
            try
            {
                SqlCommand cmd = new SqlCommand( sql, sqlcn );
                SqlDataReader r = cmd.ExecuteReader();
                while( r.Read() )
                {
                    count++;
                    if( count == strCallMultiNum )
                    {
                        s1 = r.GetString( 0 );
                        s2 = r.GetString( 1 );
                        STRCallNext( Convert.ToInt32( s1, 16 ), Convert.ToInt32( s2, 16 ) );
                    }
                }

                r.Close();
                r.Dispose();
                cmd.Dispose();
            }
            catch( Exception err )
            {
                GlobalClass.Log( "STRCheckForAnotherDeviceToCall Error - " + err.Message );
            }
        }

        if( count < strCallMultiNum )
            strCallMultiNum = 0;
    }

    /// <summary>
    /// Asks the hub to add the next device to the call. Addresses are sent in decimal.
    /// </summary>
    private void STRCallNext( long addr1, long addr2 )
    {
        SendStream( "NEXT " + addr1.ToString() + GlobalClass.sepChar + addr2.ToString() );
    }

    private void STRSetButton1LED( long addr1, long addr2, bool ledOn )
    {
        // The bool is sent as "True" or "False".
        SendStream( "MLED " + addr1 + GlobalClass.sepChar + addr2 + GlobalClass.sepChar + ledOn );
    }

    /// <summary>
    /// Sets the message LED on all of a resident's devices whose deviceType is NULL or empty,
    /// whatever their button. If GetDoorMonitorCode returns a non-empty code for the resident,
    /// nothing is changed.
    /// </summary>
    public void STRCheckForMsgLED( long resId, bool ledOn )
    {
        string sql, addr1, addr2;

        if( GetDoorMonitorCode( resId ) == "" )      // Door Monitor always takes precedence over anything else
        {
            sql = "Select strAddr1, strAddr2 From STRDevices Where resId = " + resId.ToString() + " And (deviceType Is Null Or deviceType = '')";

            using( SqlConnection sqlcn = new DatabaseConnection().cn )
            {
                try
                {
                    SqlCommand cmd = new SqlCommand( sql, sqlcn );
                    SqlDataReader r = cmd.ExecuteReader();
                    while( r.Read() )
                    {
                        addr1 = r.GetString( 0 );
                        addr2 = r.GetString( 1 );
                        STRSetButton1LED( Convert.ToInt32( addr1, 16 ), Convert.ToInt32( addr2, 16 ), ledOn );
                    }

                    r.Close();
                    r.Dispose();
                    cmd.Dispose();
                }
                catch( Exception err )
                {
                    GlobalClass.Log( "STRCheckForMsgLED Error - " + err.Message );
                }
            }
        }

        return;
    }

    /// <summary>
    /// Places a TT33 panel call to every device of a resident's button. The rows are counted first,
    /// so each device except the last is sent with otherAddressesFollow true and a 200 ms pause,
    /// and the last one with false; for example, three devices are sent with true, true and false.
    /// The station is one less than settings.tt33Station.
    /// </summary>
    private void STRTT33Call( long resId, int button )
    {
        string sql, strAddr1, strAddr2;
        int count = 0;
        long totalCount = 0;

        sql = "Select Count(resId) From STRDevices Where resId = " + resId.ToString() + " And button = " + button.ToString();

        using( SqlConnection sqlcn = new DatabaseConnection().cn )
        {
            try
            {
                SqlCommand cmd = new SqlCommand( sql, sqlcn );
                SqlDataReader r = cmd.ExecuteReader();
                if( r.Read() )
                    totalCount = r.GetInt32( 0 );

                // The first reader is closed before the second query because a connection cannot
                // have two open readers at once unless multiple active result sets are enabled.
                r.Close();

                if( totalCount > 0 )
                {
                    sql = "Select strAddr1, strAddr2 From STRDevices Where resId = " + resId.ToString() + " And button = " + button.ToString();

                    cmd = new SqlCommand( sql, sqlcn );
                    r = cmd.ExecuteReader();
                    while( r.Read() )
                    {
                        count++;
                        strAddr1 = r.GetString( 0 );
                        strAddr2 = r.GetString( 1 );
                        if( count == totalCount )
                            STRMakePanelCall( settings.tt33Station - 1, Convert.ToInt32( strAddr1, 16 ), Convert.ToInt32( strAddr2, 16 ), false, settings.usingSTRCallForward, button );
                        else
                        {
                            STRMakePanelCall( settings.tt33Station - 1, Convert.ToInt32( strAddr1, 16 ), Convert.ToInt32( strAddr2, 16 ), true, settings.usingSTRCallForward, button );
                            Pause( 200 );
                        }
                    }

                    r.Close();
                }

                r.Dispose();
                cmd.Dispose();
            }
            catch( Exception err )
            {
                GlobalClass.Log( "STRTT33Call Error - " + err.Message );
            }
        }
    }                                     

    /// <summary>
    /// Sends a TT33 panel call with the station, the address pair and the "True"/"False" follow-on
    /// flag. Like STRMakeCall, it first restarts the call-forward timer when forwarding applies to
    /// the button, so in a multi-device TT33 call the timer restarts for each device.
    /// </summary>
    private void STRMakePanelCall( long station, long toAddr1, long toAddr2, bool otherAddressesFollow, bool usingSTRCallForward, int button )
    {
        if( usingSTRCallForward && settings.strCallForwardLength > 0 )
        {
            if( STRForwardCall( button ) )
            {
                tmrSTRCallTimer.Enabled = false;
                tmrSTRCallTimer.Interval = settings.strCallForwardLength * 1000;
                tmrSTRCallTimer.Enabled = true;
            }
        }

        SendStream( "TT33 " + station.ToString() + GlobalClass.sepChar + toAddr1.ToString() + GlobalClass.sepChar + toAddr2.ToString() + GlobalClass.sepChar + otherAddressesFollow.ToString() );
    }

#endregion

} // partial class frmMain

} // end namespace
