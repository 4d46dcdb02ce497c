/*
 * Handles STR station events on the main form: panel button presses, call-down requests and input
 * calls, each arriving as a string split on GlobalClass.sepChar. Panel presses are mapped through
 * two database lookups to a typed command string that goes to CallButton. Call-down events either
 * re-alert an unreturned entry already in the callers list or insert a QwikID row and add it to
 * that list, then show the caller-ID panel and start the ringing timers. Input-call events add
 * entries to strInputCalls or deactivate them; LoadSTRInputCalls rebuilds that list from the
 * database and DisplaySTRInputCall renders one entry, firing sounds and relays only for new calls.
 * The fields cInputCallID and tmrCallDownSoundId, and tmrSTRLineActive (which marks an active
 * line), tie these paths together.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;

using System.Timers;
using Timer = System.Timers.Timer;

namespace PelviRio
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		// STR Panel Message Functionality
		
		private void STRPanelCallData(string data)
		{
			// Expects the station number in field 0 and the button number in field 1. A missing or
			// non-numeric field throws, which is only logged, so no call is made.
			try
			{
				string[] splitData = data.Split(GlobalClass.sepChar);
				long station = Convert.ToInt64(splitData[0]);
				long button = Convert.ToInt64(splitData[1]);
				
				STRPanelCall(station, button);
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRPanelCallData Error - " + ex.Message);
			}
		}
		
		private void STRPanelCall(long station, long button)
		{
			// btnType and cData stay empty unless both lookups succeed and the button type is
			// recognised. The check after the finally block then skips CallButton.
			long resId = 0;
			int btn = 0;
			string btnType = "";
			string cData = "";
			
			// The connection is disposed in the finally block, even when a query throws.
			SqlConnection cn = new DatabaseConnection().cn;
				
			try
			{
				// Maps the physical station and button pair to a resident id and that resident's
				// button slot number. Only the first matching row is read.
				SqlCommand cmd = new SqlCommand("Select resId, button From STRPanelButtons Where strStation = " + station.ToString() + " And strButton = " + button.ToString(), cn);
				SqlDataReader myReader = cmd.ExecuteReader();
				if(myReader.Read())
				{
					resId = Convert.ToInt64(myReader["resId"]);
					btn = Convert.ToInt32(myReader["button"]);
				}
				myReader.Close();
				
				// Column names are built from the slot number. For example, slot 2 reads
				// button2Type, phone2, relay2, relay2Board, relay2Length and common2Wire from the
				// resident's Names row.
				cmd = new SqlCommand("Select button" + btn.ToString() + "Type, phone" + btn.ToString() + ", relay" + btn.ToString() + ", relay" + btn.ToString() + "Board, relay" + btn.ToString() + "Length, common" + btn.ToString() + "Wire From Names Where id = " + resId.ToString(), cn);
				myReader = cmd.ExecuteReader();
				if(myReader.Read())
				{
					btnType = myReader["button" + btn.ToString() + "Type"].ToString();
					
					// cData is the type letter followed by that type's fields. For example, type
					// "R" with board 1, relay 3, length 5 and common 0 gives "R1,3,5,0", while "P"
					// is followed directly by the phone string with no separator. Any other letter
					// leaves cData empty.
					if(btnType == "P")
					{
						string phone = myReader["phone" + btn.ToString()].ToString();
						cData = btnType + phone;
					}
					else if(btnType == "R")
					{
						string buttonRelay = myReader["relay" + btn.ToString()].ToString();
						string buttonRelayBoard = myReader["relay" + btn.ToString() + "Board"].ToString();
						string buttonRelayLength = myReader["relay" + btn.ToString() + "Length"].ToString();
						string buttonCommon = myReader["common" + btn.ToString() + "Wire"].ToString();
						cData = btnType + buttonRelayBoard + "," + buttonRelay + "," + buttonRelayLength + "," + buttonCommon;
					}
					else if(btnType == "N")
					{
						string resRelays = myReader["relay" + btn.ToString()].ToString();
						string resRelaysBoard = myReader["relay" + btn.ToString() + "Board"].ToString();
						cData = btnType + resRelaysBoard + "," + resRelays;
					}
					else if(btnType == "S")
					{
						string deviceAddr1, deviceAddr2;
						// The two device addresses come from STRGetDeviceAddress, and the string
						// always ends in ",1".
						STRGetDeviceAddress(resId, btn, out deviceAddr1, out deviceAddr2);
						cData = btnType + deviceAddr1 + "," + deviceAddr2 + ",1";
					}
				}
				myReader.Close();
				myReader.Dispose();
				cmd.Dispose();
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRPanelCall Error - " + ex.Message);
			}
			finally
			{
				cn.Dispose();
			}
			
			// Runs after the connection has been disposed. residentId is assigned only when a call
			// goes ahead, and always before CallButton runs.
			if(btnType != "" && cData != "")
			{
				residentId = resId;
				CallButton(btnType, cData, btn, true);
			}
		}
		
		/// <summary>
		/// Three input shapes are handled. fromTT33 uses field 0 as an id. A pending call uses
		/// fields 0 and 1 as addresses and field 4 as the call time. A live call uses fields 0 and
		/// 1 plus the flag in field 3.
		/// </summary>
		private void STRCallDownData(string data, bool pending, bool fromTT33)
		{
			try
			{
				string[] splitData = data.Split(GlobalClass.sepChar);
				
				if(fromTT33)
				{
					long strTT33Id = Convert.ToInt64(splitData[0]);
					
					STRCallDown(0, 0, "", strTT33Id);
				}
				else
				{
					long addr1 = Convert.ToInt64(splitData[0]);
					long addr2 = Convert.ToInt64(splitData[1]);
					
					if(pending)
					{
						// Passing a non-empty call time marks the call as pending, which
						// suppresses the sound and ringing timers in STRCallDown.
						string callTime = splitData[4];
						STRCallDown(addr1, addr2, callTime, 0);
					}
					else
					{
						STRCallDown(addr1, addr2, "", 0);
						// A call back to the station is placed only when no line is active and
						// field 3 equals 1. transferType starts at 1 and becomes 2 when
						// STROpenVoiceOnCall returns true.
						if(!STRHasAnActiveCall() && Convert.ToInt32(splitData[3]) == 1)
						{
							int transferType = 1;
							long resId = STRGetResidentID(addr1, addr2);
							if(STROpenVoiceOnCall(resId, 0, addr1, addr2))
							{
								transferType = 2;
							}
							// This form's own addresses are stored as hex text. For example, "1A"
							// parses to 26.
							STRMakeCall(Convert.ToInt32(settings.strAddr1, 16), Convert.ToInt32(settings.strAddr2, 16), addr1, addr2, transferType, false, 0);
						}
					}
				}
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRCallDownData Error - " + ex.Message);
			}
		}
		
		private void STRCallDown(long addr1, long addr2, string pending, long strTT33Id)
		{
			// An empty pending string means a live call. The sound plays here before the duplicate
			// check, so it also plays for a caller already in the list.
			if(pending == "")
			{
				PlaySound("call.wav", false);
			}
			
			// STRCallDownCheck returns true when an unreturned entry for this address already
			// exists and has been handled, so nothing new is inserted.
			if(STRCallDownCheck(addr1, addr2, pending))
			{
				return;
			}
			
			try
			{
				QwikID callerInfoRecord;
				
				// A positive TT33 id takes the TT33 save path. Otherwise the addresses are saved,
				// together with the pending time if there is one.
				if(strTT33Id > 0)
				{
					callerInfoRecord = STRSaveQwikIDInfo_TT33(strTT33Id);
				}
				else
				{
					callerInfoRecord = STRSaveQwikIDInfo(addr1, addr2, pending);
				}
				
				// A positive id means the QwikID row was inserted and the record added to callers.
				// If the insert failed, the panel is not shown.
				if(callerInfoRecord.id > 0)
				{
					ShowCallerIDBox();
					
					if(pending == "")
					{
						ProcessQwikID(callerInfoRecord, true, true);
						
						// All three call-down timers are stopped before tmrSTRCallDown alone is
						// re-enabled below, so only that one keeps running.
						tmrSTRCallDown.Enabled = false;
						tmrPhoneRing.Enabled = false;
						tmrVoIPCallDown.Enabled = false;
						
						// The wording and colour depend on the line state: a blue "Call Request"
						// when a line is already active, a red "Receiving a Call" when idle.
						if(STRHasAnActiveCall())
						{
							lblReceive.Text = "Call Request from " + callerInfoRecord.displayName;
							lblReceive.ForeColor = Color.Blue;
						}
						else
						{
							lblReceive.Text = "Receiving a Call from " + callerInfoRecord.displayName;
							lblReceive.ForeColor = Color.Red;
						}
						
						tmrSTRCallDown.Enabled = true;
						
						// The tag counts repeats in TimerCallDownSound. The id lets
						// STRUpdateQwikIDStatus stop the sound once this caller leaves the list.
						tmrCallDownSoundTag = 0;
						tmrCallDownSoundId = callerInfoRecord.id;
						tmrCallDownSound.Enabled = true;
					}
					else
					{
						ProcessQwikID(callerInfoRecord, true, false);
					}
					
					picCallerID.Invalidate();
				}
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRCallDownCheck Error - " + ex.Message);
			}
		}
		
		/// <summary>
		/// Addresses are compared as uppercase hex without leading zeros, the same format
		/// STRSaveQwikIDInfo stores. For example, 255 becomes "FF". Only entries whose callReturned
		/// is empty can match.
		/// </summary>
		private bool STRCallDownCheck(long addr1, long addr2, string pending)
		{
			bool callAlreadyExists = false;
			try
			{
				for(int i = 0; i < callers.Count; i++)
				{
					string hAddr1 = addr1.ToString("X");
					string hAddr2 = addr2.ToString("X");
					
					if(callers[i].strCallAddr1 == hAddr1 && callers[i].strCallAddr2 == hAddr2 && callers[i].callReturned == "")
					{
						tmrSTRCallDown.Enabled = false;
						tmrPhoneRing.Enabled = false;
						tmrVoIPCallDown.Enabled = false;
						
						// When idle, the existing entry is re-alerted and logged, and the method
						// returns true at once, so no second QwikID row is created.
						if(!STRHasAnActiveCall())
						{
							ShowCallerIDBox();
							
							if(pending == "")
							{
								lblReceive.Text = "Receiving a Call from " + callers[i].displayName;
								lblReceive.ForeColor = Color.Red;
								
								tmrSTRCallDown.Enabled = true;
								
								DisplayQwikIDPhoto(callers[i].resId, false, true, callers[i].strTT33Id);
								
								tmrCallDownSoundTag = 0;
								// -1 disables the caller-gone check in STRUpdateQwikIDStatus,
								// which only runs for ids above 0. The sound then stops after four
								// ticks or when the callers list empties.
								tmrCallDownSoundId = -1;
								tmrCallDownSound.Enabled = true;
							}
							
							DBLog(callers[i].resId, "STR Call Down", callers[i].displayName, true);
							
							callAlreadyExists = true;
							return callAlreadyExists;
						}
						else
						{
							if(pending == "")
							{
								lblReceive.Text = "Call Request from " + callers[i].displayName;
								lblReceive.ForeColor = Color.Blue;
								
								tmrSTRCallDown.Enabled = true;
							}
							
							// When a line is active, a repeat within 5 minutes of the stored
							// callTime counts as a duplicate. For example, with the first call
							// stored at minute 0, a repeat at minute 4 is suppressed. A repeat at
							// minute 6 keeps scanning and may return false, which inserts a new
							// row.
							DateTime callTimePlus = callers[i].callTime.Add(new TimeSpan(0, 5, 0));
							if(DateTime.Now < callTimePlus)
							{
								callAlreadyExists = true;
								return callAlreadyExists;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRCallDownCheck Error - " + ex.Message);
			}
			
			// Returns false when no entry matched or an exception was logged.
			return callAlreadyExists;
		}
		
		private void ShowCallerIDBox()
		{
			cmdHideCallerID.Text = language.GetText(37);
			pnlCallerID.Visible = true;
			pnlCallerID.BringToFront();
			CheckWindowSize();
		}
		
		private void CheckWindowSize()
		{
			if(settings.minimize)
			{
				if(WindowState == FormWindowState.Minimized)
				{
					LoadWindowSize("main");
				}
				// Setting TopMost true and then false brings the window to the front without
				// leaving it always on top. This happens only when the minimize setting is on.
				TopMost = true;
				TopMost = false;
			}
		}
		
		/// <summary>
		/// The pending string is only parsed here; if parsing fails, callTime stays at
		/// DateTime.Now, yet the pending branch below still inserts that value.
		/// </summary>
		private QwikID STRSaveQwikIDInfo(long addr1, long addr2, string pending)
		{
			QwikID callerInfoRecord = new QwikID();
			
			string cmdTxt;
			string hAddr1 = addr1.ToString("X");
			string hAddr2 = addr2.ToString("X");
			
			callerInfoRecord.strCallAddr1 = hAddr1;
			callerInfoRecord.strCallAddr2 = hAddr2;
			callerInfoRecord.callTime = DateTime.Now;
			
			try
			{
				if(pending != "")
				{
					callerInfoRecord.callTime = Convert.ToDateTime(pending);
				}
			}
			catch
			{}
			
			// Pending calls store their own time. Live calls use the database server's GetDate().
			if(pending != "")
			{
				cmdTxt = "Insert Into QwikID (entryId, strCallAddr1, strCallAddr2, callTime) Values (" + GlobalClass.entryId.ToString() + ", '" + hAddr1 + "', '" + hAddr2 + "', '" + callerInfoRecord.callTime + "'); Select Cast(SCOPE_IDENTITY() As int);";
			}
			else
			{
				cmdTxt = "Insert Into QwikID (entryId, strCallAddr1, strCallAddr2, callTime) Values (" + GlobalClass.entryId.ToString() + ", '" + hAddr1 + "', '" + hAddr2 + "', GetDate()); Select Cast(SCOPE_IDENTITY() As int);";
			}
			
			SqlConnection cn = new DatabaseConnection().cn;
				
			try
			{
				SqlCommand cmd = new SqlCommand(cmdTxt, cn);
				// The batch returns the new identity value as an int. The record is added to
				// callers only after the insert succeeds; on failure it is returned without an id
				// being set.
				callerInfoRecord.id = (int)cmd.ExecuteScalar();
				cmd.Dispose();
				
				callers.Add(callerInfoRecord);
				picDirHeader.Invalidate();
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRSaveQwikIDInfo Error - " + ex.Message);
			}
			finally
			{
				cn.Dispose();
			}
			
			return(callerInfoRecord);
		}
		
		private bool STRHasAnActiveCall()
		{
			// An active line is represented solely by tmrSTRLineActive being enabled.
			return tmrSTRLineActive.Enabled;
		}
		
		private void TimerCallDownSound(object source, ElapsedEventArgs e)
		{
			// Plays the sound once per tick and stops after the fourth tick. Counting the play in
			// STRCallDown, a new live call is sounded five times.
			tmrCallDownSoundTag++;
			PlaySound("call.wav", false);
			
			if(tmrCallDownSoundTag >= 4)
			{
				tmrCallDownSound.Enabled = false;
			}
		}
		
		private void STRUpdateQwikIDStatus()
		{
			// Reloads callers through LoadQwikIDs first. The panel is then hidden when the list is
			// empty and visible; otherwise the ringing sound stops if its caller id is no longer
			// listed.
			LoadQwikIDs();
			
			if(pnlCallerID.Visible && callers.Count == 0)
			{
				// there are no longer any Callers in the list
				// close the ID box
				pnlCallerID.Visible = false;
				ClosePhoto();
				
				tmrCallDownSound.Enabled = false;
			}
			else
			{
				if(tmrCallDownSoundId > 0)
				{
					bool callerExists = false;
					for(int i = 0; i < callers.Count; i++)
					{
						if(callers[i].id == tmrCallDownSoundId)
						{
							callerExists = true;
							break;
						}
					}
					if(!callerExists)
					{
						// caller has been acknowledged already
						tmrCallDownSound.Enabled = false;
					}
				}
			}
		}
		
		private void STRUpdateQwikIDStatus(long addr1, long addr2, bool callActive)
		{
			// When a call is active, this entry's open rows for the station get callReturned set.
			// Rows from other entries for the same station are flagged removed, the local list is
			// updated to match, and the change is broadcast with "QWIK". When no call is active,
			// only the transfer addresses are cleared.
			if(callActive)
			{
				string hAddr1 = addr1.ToString("X");
				string hAddr2 = addr2.ToString("X");
				
				GlobalClass.SQLExecute("Update QwikID Set callReturned = GetDate() Where entryId = " + GlobalClass.entryId.ToString() + " And strCallAddr1 = '" + hAddr1 + "' And strCallAddr2 = '" + hAddr2 + "' And callReturned Is Null And removed Is Null");
				GlobalClass.SQLExecute("Update QwikID Set removed = 'True' Where entryId <> " + GlobalClass.entryId.ToString() + " And strCallAddr1 = '" + hAddr1 + "' And strCallAddr2 = '" + hAddr2 + "' And removed Is Null");
				
				for(int i = 0; i < callers.Count; i++)
				{
					if(callers[i].strCallAddr1 == hAddr1 && callers[i].strCallAddr2 == hAddr2 && callers[i].callReturned == "")
					{
						callers[i].callReturned = DateTime.Now.ToString();
					}
				}
				
				STRSendQwikIDStatusToOtherEntries();
			}
			else
			{
				transferAddr1 = "";
				transferAddr2 = "";
			}
			
			picCallerID.Invalidate();
		}
		
		private void picSTRLineActive_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				if(settings.usingSTR && STRHasAnActiveCall())
				{
					// The icon is drawn only when STR is in use and a line is active; a
					// strLineActive value of 0 selects the red phone. Exceptions are discarded, so
					// painting never raises.
					if(strLineActive == 0)
					{
						e.Graphics.DrawImage(Properties.Resources.phone_red_35x35, 0, 0);
					}
					else
					{
						e.Graphics.DrawImage(Properties.Resources.phone_35x35, 0, 0);
					}
				}
			}
			catch
			{}
		}
		
		private void STRSendQwikIDStatusToOtherEntries()
		{
			SendStream("QWIK");
		}
		
		private void STRDoorRelase()
		{
			// A door release requires the setting, a serial port, and DoorReleaseNotAllowed
			// returning false for drResCall.
			if(settings.strDoorRelease)
			{
				if(settings.usingSerialCommPort)
				{
					if(!DoorReleaseNotAllowed(drResCall))
					{
						ActivateRelay(settings.strDoorReleaseB, settings.strDoorReleaseR, settings.strDoorReleaseL, false, false, 1);
						
						if(settings.voicePrompts)
						{
							// With voice prompts on, the prompt file depends on the release relay
							// length: 5 or more plays 22.wav, anything shorter plays 09.wav.
							if(settings.strDoorReleaseL >= 5)
							{
								PlaySound("22.wav", true);
							}
							else
							{
								PlaySound("09.wav", true);
							}
						}
						else
						{
							PlaySound("valid.wav", false);
						}
						
						// After the relay fires, the status box closes, the call is cancelled and
						// removed from the queue, and the release is logged against drResCall.
						CloseStatusBox();
						STRCancelCall(false);
						RemoveCallFromQueue();
						DBLog(drResCall, "STR Door Release", "", true);
					}
				}
			}
		}
		
		// Start STR Input Call Display
		
		private void STRInputCallData(string data, bool pending)
		{
			try
			{
				// Six fields are required, in this order: id, addr1, addr2, callType, isActive,
				// callTime.
				string[] splitData = data.Split(GlobalClass.sepChar);
				
				long id = Convert.ToInt64(splitData[0]);
				long addr1 = Convert.ToInt64(splitData[1]);
				long addr2 = Convert.ToInt64(splitData[2]);
				long callType = Convert.ToInt64(splitData[3]);
				bool isActive = Convert.ToBoolean(splitData[4]);
				string callTime = splitData[5];
				
				string hAddr1 = addr1.ToString("X");
				string hAddr2 = addr2.ToString("X");
				
				if(isActive)
				{
					STRInputCall ic = new STRInputCall();
					ic.id = id;
					ic.strCallAddr1 = hAddr1;
					ic.strCallAddr2 = hAddr2;
					// The hex strings are parsed back with base 16, which gives the original
					// addresses for the resident lookup.
					ic.resId = STRGetResidentID(Convert.ToInt32(ic.strCallAddr1, 16), Convert.ToInt32(ic.strCallAddr2, 16));
					
					if(callTime != "")
					{
						// An empty call time falls back to the current time.
						ic.callTime = Convert.ToDateTime(callTime);
					}
					else
					{
						ic.callTime = DateTime.Now;
					}
					
					ic.callType = callType;
					ic.active = true;
					
					// An active event is added to both the list and the list control, then
					// displayed with newCall set, so its sounds, relays and log entry fire.
					strInputCalls.Add(ic);
					AddSTRInputCallToList(ic);
					
					DisplaySTRInputCall(ic, true, false);
				}
				else
				{
					// Inactive events carry the type plus 128, so subtracting restores the
					// matching active type. For example, 131 becomes 3.
					callType -= 128;
					
					// inactive call
					STRInputCall ic = strInputCalls.Find(delegate(STRInputCall i) { return i.strCallAddr1 == hAddr1 && i.strCallAddr2 == hAddr2 && i.active && !i.acknowledged && i.callType == callType; });
					// Only the first unacknowledged active match is acknowledged, both here and in
					// the database, where its entryId is reset to 0. If that call is the one on
					// screen, STRAckInputCall also runs.
					if(ic != null)
					{
						ic.active = false;
						ic.acknowledged = true;
						
						if(cInputCallID == ic.id)
						{
							STRAckInputCall(ic, false);
						}
						
						GlobalClass.SQLExecute("Update STRInputCalls Set acknowledged = 'True', entryId = 0 Where id = " + ic.id + " And (acknowledged Is Null Or acknowledged = 'False')");
					}
					
					// Every remaining active match for this station and type is then deactivated.
					// If the shown call is among them, it is redrawn with update set, which
					// refreshes only its buttons.
					for(int i = 0; i < strInputCalls.Count; i++)
					{
						if(strInputCalls[i].strCallAddr1 == hAddr1 && strInputCalls[i].strCallAddr2 == hAddr2 && strInputCalls[i].callType == callType && strInputCalls[i].active)
						{
							strInputCalls[i].active = false;
							
							if(strInputCalls[i].id == cInputCallID)
							{
								DisplaySTRInputCall(strInputCalls[i], false, true);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRInputCallData Error - " + ex.Message);
			}
		}
		
		private void LoadSTRInputCalls()
		{
			strInputCalls.Clear();
			lstSTRInputCalls.Items.Clear();
			
			// Collapses the panel to the top edge of the list before the list is refilled.
			pnlSTRInput.Height = lstSTRInputCalls.Top;
			
			string displayAtEntries = "";
			
			SqlConnection cn = new DatabaseConnection().cn;
				
			try
			{
				// Wrapping the stored list in commas makes the pattern match whole ids. For
				// example, ",1,3,7," matches "%,3,%", but ",13," does not.
				SqlCommand cmd = new SqlCommand("Select inputNum From STRInputs Where ',' + displayAtEntries + ',' Like '%," + GlobalClass.entryId.ToString() + ",%' And disable = 'False'", cn);
				SqlDataReader myReader = cmd.ExecuteReader();
				while(myReader.Read())
				{
					int inputNum = Convert.ToInt16(myReader["inputNum"]);
					if(displayAtEntries != "")
					{
						displayAtEntries += " Or ";
					}
					
					// Builds an OR filter. For example, inputs 2 and 5 give
					// "STRInputCalls.inputNum = 2 Or STRInputCalls.inputNum = 5".
					displayAtEntries += "STRInputCalls.inputNum = " + inputNum;
				}
				myReader.Close();
				
				// With no enabled inputs for this entry, the second query is skipped and the list
				// stays empty.
				if(displayAtEntries != "")
				{
					string cmdTxt;
					// Selects open calls that are unclaimed or claimed by this entry, oldest id
					// first, joined to their device's sensor states.
					cmdTxt = "Select STRInputCalls.id, STRInputCalls.callTime, STRInputCalls.strCallAddr1, STRInputCalls.strCallAddr2, STRInputCalls.inputNum, STRInputCalls.acknowledged, " +
											"STRDevices.s1State, STRDevices.s2State " +
											"From STRInputCalls Inner Join STRDevices " +
											"On (STRDevices.strAddr1 = STRInputCalls.strCallAddr1 And STRDevices.strAddr2 = STRInputCalls.strCallAddr2) " +
											"Where (" + displayAtEntries + ") And (STRInputCalls.closed Is Null Or STRInputCalls.closed = 'False') And (STRInputCalls.entryId Is Null Or STRInputCalls.entryId = " + GlobalClass.entryId.ToString() + ") " +
											"Order By STRInputCalls.id";
					cmd = new SqlCommand(cmdTxt, cn);
					myReader = cmd.ExecuteReader();
					while(myReader.Read())
					{
						STRInputCall ic = new STRInputCall();
						ic.id = Convert.ToInt32(myReader["id"]);
						ic.strCallAddr1 = Convert.ToString(myReader["strCallAddr1"]);
						ic.strCallAddr2 = Convert.ToString(myReader["strCallAddr2"]);
						ic.resId = STRGetResidentID(Convert.ToInt32(ic.strCallAddr1, 16), Convert.ToInt32(ic.strCallAddr2, 16));
						ic.callTime = Convert.ToDateTime(myReader["callTime"]);
						ic.callType = Convert.ToInt32(myReader["inputNum"]);
						
						// For types 2 to 5, a closed sensor marks this row active and clears
						// active on earlier rows for the same station and type. Because rows
						// arrive in id order, the newest one stays active.
						if(ic.callType == 3 ||
							ic.callType == 2 ||
							ic.callType == 5 ||
							ic.callType == 4)
						{
							// Station is Secure or Supervised and one of it's Sensors is Closed
							string s1State = Convert.ToString(myReader["s1State"]);
							string s2State = Convert.ToString(myReader["s2State"]);
							if(s1State == "C" || s2State == "C")
							{
								ic.active = true;
								
								for(int i = 0; i < strInputCalls.Count; i++)
								{
									if(strInputCalls[i].strCallAddr1 == ic.strCallAddr1 && strInputCalls[i].strCallAddr2 == ic.strCallAddr2 && strInputCalls[i].callType == ic.callType && strInputCalls[i].active)
									{
										strInputCalls[i].active = false;
									}
								}
							}
						}
						
						// A null acknowledged column leaves the field at its default.
						if(myReader["acknowledged"] != DBNull.Value)
						{
							ic.acknowledged = Convert.ToBoolean(myReader["acknowledged"]);
						}
						
						strInputCalls.Add(ic);
						AddSTRInputCallToList(ic);
					}
					myReader.Close();
				}
				
				// Runs whether or not the second query ran, disposing whichever reader was opened
				// last.
				myReader.Dispose();
				cmd.Dispose();
			}
			catch(Exception ex)
			{
				GlobalClass.Log("LoadSTRInputCalls Error - " + ex.Message);
			}
			finally
			{
				cn.Dispose();
			}
			
			// Called even after a logged error, so the panel reflects whatever was loaded.
			DisplaySTRInputCalls();
		}
		
		private void DisplaySTRInputCalls()
		{
			try
			{
				// Prefers the call already shown in cInputCallID, falls back to the first entry,
				// and hides the panel when the list is empty.
				if(strInputCalls.Count > 0)
				{
					STRInputCall ic = strInputCalls.Find(delegate(STRInputCall i) { return i.id == cInputCallID; });
					if(ic != null)
					{
						DisplaySTRInputCall(ic, false, false);
					}
					else
					{
						DisplaySTRInputCall(strInputCalls[0], false, false);
					}
				}
				else
				{
					pnlSTRInput.Visible = false;
				}
			}
			catch(Exception ex)
			{
				GlobalClass.Log("DisplaySTRInputCalls Error - " + ex.Message);
			}
		}
		
		private void DisplaySTRInputCall(STRInputCall inputCall, bool newCall, bool update)
		{
			try
			{
				string descr;
				int displayNotesType = -1;
				string displayColor = "R";
				string logEvent = "";
				string wavefile = "";
				int waveRepeat = 0;
				string activateRelays = "";
				bool relayWait = false;
				int relayWaitSec = 0;
				string activateRelays2 = "";
				bool relayWait2 = false;
				int relayWaitSec2 = 0;
				bool turnOnAudio = false;
				string contactType = "M";
				
				// With update set, the details lookup, labels and alerts are skipped. Only the
				// buttons, the current id and the selection are refreshed.
				if(!update)
				{
					STRGetInputCallDetails(inputCall.callType, out descr, out displayNotesType, out displayColor, out logEvent, out wavefile, out waveRepeat, out activateRelays, out relayWait, out relayWaitSec, out activateRelays2, out relayWait2, out relayWaitSec2, out turnOnAudio, out contactType);
					
					inputCall.turnOnAudio = turnOnAudio;
					inputCall.contactType = contactType;
					inputCall.logEvent = logEvent;
					
					// Any contact type other than "L" is deactivated immediately. Only "L" calls
					// stay active until an inactive event arrives.
					if(contactType != "L")
					{
						inputCall.active = false;
					}
					
					lblSTRInputDescr.Text = descr;
					
					STRInputCallDisplayColor(displayColor);
					
					// Today's calls show only the time, for example "3:05 PM". Earlier calls this
					// year add the month and day, and older ones use a short numeric date.
					if(inputCall.callTime.Day == DateTime.Now.Day && inputCall.callTime.Month == DateTime.Now.Month && inputCall.callTime.Year == DateTime.Now.Year)
					{
						lblSTRInputDateTime.Text = inputCall.callTime.ToString("h:mm tt");
					}
					else
					{
						if(inputCall.callTime.Year == DateTime.Now.Year)
						{
							lblSTRInputDateTime.Text = inputCall.callTime.ToString("MMM d h:mm tt");
						}
						else
						{
							lblSTRInputDateTime.Text = inputCall.callTime.ToString("M/d/yy h:mm tt");
						}
					}
					
					// Display and/or Log Associated Resident
					InputCallResidentInfo(inputCall.resId, displayNotesType);
					
					if(newCall)
					{
						// Add Alert Trigger(s)
						strActiveRelay = "";
						strActiveRelay2 = "";
						tmrWaveRepeat.Enabled = false;
						
						if(wavefile != "")
						{
							PlaySound(wavefile, false);
							
							if(waveRepeat > 0)
							{
								tmrWaveRepeatTag = wavefile;
								// waveRepeat is in seconds. For example, 30 becomes a 30000 ms
								// interval.
								tmrWaveRepeat.Interval = waveRepeat * 1000;
								tmrWaveRepeat.Enabled = true;
							}
						}
						
						// The relay spec must be exactly 7 digits: 2 for the board, 2 for the
						// relay and 3 for the length. For example, "0103005" gives board 1, relay
						// 3, length 5. A length of 0 becomes -1, and board or relay 0 skips
						// activation.
						if(activateRelays.Length == 7)
						{
							int strRelayBoard = Convert.ToInt32(activateRelays.Substring(0, 2));
							int strRelay = Convert.ToInt32(activateRelays.Substring(2, 2));
							int strRelayLength = Convert.ToInt32(activateRelays.Substring(4, 3));
							
							if(strRelayLength < 1)
							{
								strRelayLength = -1;
							}
							if(strRelayBoard > 0 && strRelay > 0)
							{
								// With relayWait set, activation is deferred through an
								// ActivateRelaysTimer tagged with the call id and kept in
								// activateRelaysTimers. Otherwise the relay fires now and its spec
								// is kept in strActiveRelay.
								if(relayWait)
								{
									ActivateRelaysTimer t = new ActivateRelaysTimer(inputCall.id, strRelayBoard, strRelay, strRelayLength, 1);
									activateRelaysTimers.Add(t);
									t.Elapsed += ActivateRelaysTimer_Tick;
									t.Interval = relayWaitSec * 1000;
									t.Enabled = true;
								}
								else
								{
									strActiveRelay = activateRelays;
									ActivateRelay(strRelayBoard, strRelay, strRelayLength, false, false, 1);
								}
							}
						}
						
						// The second relay spec follows the same format and rules, using
						// strActiveRelay2.
						if(activateRelays2.Length == 7)
						{
							int strRelayBoard2 = Convert.ToInt32(activateRelays2.Substring(0, 2));
							int strRelay2 = Convert.ToInt32(activateRelays2.Substring(2, 2));
							int strRelayLength2 = Convert.ToInt32(activateRelays2.Substring(4, 3));
							
							if(strRelayLength2 < 1)
							{
								strRelayLength2 = -1;
							}
							if(strRelayBoard2 > 0 && strRelay2 > 0)
							{
								if(relayWait2)
								{
									ActivateRelaysTimer t = new ActivateRelaysTimer(inputCall.id, strRelayBoard2, strRelay2, strRelayLength2, 1);
									activateRelaysTimers.Add(t);
									t.Elapsed += ActivateRelaysTimer_Tick;
									t.Interval = relayWaitSec2 * 1000;
									t.Enabled = true;
								}
								else
								{
									strActiveRelay2 = activateRelays2;
									ActivateRelay(strRelayBoard2, strRelay2, strRelayLength2, false, false, 1);
								}
							}
						}
						
						if(logEvent == "Y")
						{
							DBLog(inputCall.resId, "STR Input Displayed", inputCall.callType.ToString(), true);
						}
					}
					
					// The count label appears only when more than one call is listed.
					if(strInputCalls.Count > 1)
					{
						lblSTRNumCalls.Text = strInputCalls.Count.ToString() + " Calls";
					}
					else
					{
						lblSTRNumCalls.Text = "";
					}
					
				}
				
				// Acknowledged calls show the resident-call and close buttons. The reset message
				// appears while an "L" call is still active and closing before reset is not
				// allowed.
				if(inputCall.acknowledged)
				{
					cmdSTRAckCall.Visible = false;
					cmdSTRCallRes.Visible = true;
					
					if(inputCall.active && inputCall.contactType == "L" && !strAllowCloseBeforeReset)
					{
						lblSTRCallResetMsg.Visible = true;
					}
					else
					{
						lblSTRCallResetMsg.Visible = false;
					}
					
					cmdSTRClose.Visible = true;
				}
				else
				{
					cmdSTRAckCall.Visible = true;
					cmdSTRCallRes.Visible = false;
					cmdSTRClose.Visible = false;
					lblSTRCallResetMsg.Visible = false;
				}
				
				// Records this call as the one shown; DisplaySTRInputCalls and STRInputCallData
				// use this id later.
				cInputCallID = inputCall.id;
				cInputCallInovonics = false;
				
				pnlSTRInput.Visible = true;
				pnlSTRInput.BringToFront();
				CheckWindowSize();
				
				STRInputCallsMakeSelection();
			}
			catch(Exception ex)
			{
				GlobalClass.Log("DisplaySTRInputCall Error - " + ex.Message);
			}
		}
		
		private void STRGetInputCallDetails(long inputNum, out string descr, out int displayNotesType, out string displayColor, out string logEvent, out string wavefile, out int waveRepeat, out string activateRelays, out bool relayWait, out int relayWaitSec, out string activateRelays2, out bool relayWait2, out int relayWaitSec2, out bool turnOnAudio, out string contactType)
		{
			// Defaults are assigned first, so every out value is valid even when no row matches or
			// the query fails. Each nullable column overrides its default only when it is not
			// null.
			descr = "";
			displayNotesType = -1;
			displayColor = "R";
			logEvent = "";
			wavefile = "";
			waveRepeat = 0;
			activateRelays = "";
			relayWait = false;
			relayWaitSec = 0;
			activateRelays2 = "";
			relayWait2 = false;
			relayWaitSec2 = 0;
			turnOnAudio = false;
			contactType = "M";
			
			SqlConnection cn = new DatabaseConnection().cn;
				
			try
			{
				SqlCommand cmd = new SqlCommand("Select descr, displayNotesType, displayColor, logEvent, wavefile, waveRepeat, activateRelays, relayWait, relayWaitSec, activateRelays2, relayWait2, relayWaitSec2, turnOnAudio, contactType From STRInputs Where inputNum = " + inputNum.ToString(), cn);
				SqlDataReader myReader = cmd.ExecuteReader();
				if(myReader.Read())
				{
					descr = Convert.ToString(myReader["descr"]);
					
					if(myReader["displayNotesType"] != DBNull.Value)
					{
						displayNotesType = Convert.ToInt16(myReader["displayNotesType"]);
					}
					if(myReader["displayColor"] != DBNull.Value)
					{
						displayColor = Convert.ToString(myReader["displayColor"]);
					}
					if(myReader["logEvent"] != DBNull.Value)
					{
						logEvent = Convert.ToString(myReader["logEvent"]);
					}
					if(myReader["wavefile"] != DBNull.Value)
					{
						wavefile = Convert.ToString(myReader["wavefile"]);
					}
					if(myReader["waveRepeat"] != DBNull.Value)
					{
						waveRepeat = Convert.ToInt32(myReader["waveRepeat"]);
					}
					if(myReader["activateRelays"] != DBNull.Value)
					{
						activateRelays = Convert.ToString(myReader["activateRelays"]);
					}
					if(myReader["relayWait"] != DBNull.Value)
					{
						relayWait = Convert.ToBoolean(myReader["relayWait"]);
					}
					if(myReader["relayWaitSec"] != DBNull.Value)
					{
						relayWaitSec = Convert.ToInt32(myReader["relayWaitSec"]);
					}
					if(myReader["activateRelays2"] != DBNull.Value)
					{
						activateRelays2 = Convert.ToString(myReader["activateRelays2"]);
					}
					if(myReader["relayWait2"] != DBNull.Value)
					{
						relayWait2 = Convert.ToBoolean(myReader["relayWait2"]);
					}
					if(myReader["relayWaitSec2"] != DBNull.Value)
					{
						relayWaitSec2 = Convert.ToInt32(myReader["relayWaitSec2"]);
					}
					if(myReader["turnOnAudio"] != DBNull.Value)
					{
						turnOnAudio = Convert.ToBoolean(myReader["turnOnAudio"]);
					}
					if(myReader["contactType"] != DBNull.Value)
					{
						contactType = Convert.ToString(myReader["contactType"]);
					}
				}
				myReader.Close();
				myReader.Dispose();
				cmd.Dispose();
			}
			catch(Exception ex)
			{
				GlobalClass.Log("STRGetInputCallDetails Error - " + ex.Message);
			}
			finally
			{
				cn.Dispose();
			}
		}
	}
}
