/*
 * Drives a serial wireless receiver for the service: it opens the configured COM port, turns
 * received frames into per-device input, tamper, battery and reset states kept in the database,
 * and turns state changes into input calls. InovonicsProcessInput loads the stored device with
 * GetInovonicsDevice, compares each bit, calls InovonicsInputCall for each change and writes the
 * result back through InovonicsUpdateDevice. InovonicsInputCall reads the device type settings,
 * may defer the call with a timer, sends it to configured entries or records it as pending, then
 * logs it and notifies pagers, email and CS. Each of those can be delayed by its own timer held in
 * a shared list, and a release of an "L" contact cancels matching timers. Connection failures arm
 * tmrInovonicsConnect, whose handler retries InovonicsConnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Threading;
using System.Security.Cryptography;
using System.Text;
using System.Net.Sockets;
using System.Net.Mail;
using System.Net.Mime;
using System.ServiceProcess;
using Newtonsoft.Json;

namespace ValbeVio
{
	public partial class ValbeVio : ServiceBase
	{
		/// <summary>
		/// Parses one received frame; only frames whose first byte is 0x72 are handled. Bytes 2 to
		/// 5 hold the device id, byte 14 the input bits and byte 15 the status bits. A frame
		/// shorter than 16 bytes throws an IndexOutOfRangeException, which the catch logs and
		/// swallows, so the receive path keeps running.
		/// </summary>
		private void InovonicsProcessInput(byte[] br)
		{
			try
			{
				if (br[0] == 0x72)
				{
					// ToString("X") drops leading zeros, so the loops below pad each byte to two
					// digits; 0x0A gives "A", then "0A". Without padding, the concatenated digits
					// would shift and yield a different id.
					string input4Hex = br[2].ToString("X");
					string input3Hex = br[3].ToString("X");
					string input2Hex = br[4].ToString("X");
					string input1Hex = br[5].ToString("X");
					while (input4Hex.Length < 2)
					{
						input4Hex = "0" + input4Hex;
					}
					while (input3Hex.Length < 2)
					{
						input3Hex = "0" + input3Hex;
					}
					while (input2Hex.Length < 2)
					{
						input2Hex = "0" + input2Hex;
					}
					while (input1Hex.Length < 2)
					{
						input1Hex = "0" + input1Hex;
					}
					// The pairs are joined with br[2] as the most significant and parsed in the
					// base held in dongleMemAdd1; Convert.ToInt64 throws unless that base is 2, 8,
					// 10 or 16.
					long deviceId = Convert.ToInt64(input4Hex + input3Hex + input2Hex + input1Hex, dongleMemAdd1);
					// GetInovonicsDevice returns the last stored state, inserting a row for an
					// unknown id, so the checks below compare this frame against the previous one.
					InovonicsDevice d = GetInovonicsDevice(deviceId);
					bool update = false;
					// BitArray index 0 is the least significant bit, so input[0] is mask 0x01 and
					// input[1] is 0x02, while status[3], status[5] and status[6] are 0x08, 0x20
					// and 0x40.
					BitArray input = new BitArray(new byte[] { br[14] });
					BitArray status = new BitArray(new byte[] { br[15] });
					// An input raises a call only when it changes, so repeated frames with the
					// same state raise no calls.
					if (input[0] != d.input1)
					{
						d.input1 = input[0];
						update = true;
						InovonicsInputCall(deviceId, "1", d.input1, "", false);
					}
					if (input[1] != d.input2)
					{
						d.input2 = input[1];
						update = true;
						InovonicsInputCall(deviceId, "2", d.input2, "", false);
					}
					// The reset bit is debounced. A reset within 2.5 seconds of the stored
					// resetReceived is cleared, so one press spread over several frames counts
					// once. d.reset also decides whether InovonicsUpdateDevice writes
					// resetReceived.
					d.reset = status[3];
					if (d.reset)
					{
						TimeSpan s = DateTime.Now - d.resetReceived;
						if (s.TotalSeconds < 2.5)
						{
							d.reset = false;
						}
						else
						{
							d.resetReceived = DateTime.Now;
							update = true;
							// In program mode the first logged-in editor client in program mode
							// gets "ADDI <id>". The service flag, the client flag and the client
							// timer are then cleared, and the break stops the loop, so a
							// program-mode session captures one device.
							if (inovonicsInProgramMode)
							{
								foreach (DictionaryEntry de in clientsList)
								{
									HandleClient c = (HandleClient)de.Value;
									if (c.loggedIn && c.editorConn && c.inovonicsProgramMode)
									{
										this.inovonicsInProgramMode = false;
										c.inovonicsProgramMode = false;
										c.tmrInovonicsProg.Enabled = false;
										c.SendStream("ADDI " + deviceId.ToString());
										break;
									}
								}
							}
						}
					}
					// Tamper and low battery raise calls with call types "T" and "B", next to "1"
					// and "2" for the two inputs.
					if (status[5] != d.tamper)
					{
						d.tamper = status[5];
						update = true;
						InovonicsInputCall(deviceId, "T", d.tamper, "", false);
					}
					if (status[6] != d.lowBattery)
					{
						d.lowBattery = status[6];
						update = true;
						InovonicsInputCall(deviceId, "B", d.lowBattery, "", false);
					}
					// lastMessage is refreshed at most once per 2.5 seconds, so a burst of
					// identical frames causes no database writes while a device that keeps sending
					// still has its time updated.
					TimeSpan ss = DateTime.Now - d.lastMessage;
					if (ss.TotalSeconds >= 2.5)
					{
						d.lastMessage = DateTime.Now;
						update = true;
					}
					if (update)
					{
						this.InovonicsUpdateDevice(d);
					}
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsProcessInput - Error:" + e.Message);
			}
		}
		
		/// <summary>
		/// Returns the inovonicsPort value from the first Settings row, or -1 when there is no row
		/// or any error occurs; errors are swallowed without logging. GetByte limits the result to
		/// 0..255.
		/// </summary>
		private int InovonicsGetCommPort()
		{
			int commPort = -1;
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand("Select inovonicsPort From Settings", cn);
				SqlDataReader r = c.ExecuteReader();
				if (r.Read())
				{
					commPort = r.GetByte(0);
				}
				r.Close();
				r.Dispose();
				c.Dispose();
			}
			catch { }
			finally
			{
				cn.Dispose();
			}
			return commPort;
		}
		
		/// <summary>
		/// Tries only while not connected. If the port is still closed afterwards, or an exception
		/// escapes, InovonicsNoReceiver arms the retry timer.
		/// </summary>
		private void InovonicsConnect()
		{
			try
			{
				if (!inovonicsConnected)
				{
					InovonicsOpenCommPort();
					if (!spInovonics.IsOpen)
					{
						this.InovonicsNoReceiver();
					}
				}
			}
			catch (Exception e)
			{
				this.InovonicsNoReceiver();
				GlobalClass.DebugData("InovonicsConnect() - Error:" + e.Message);
			}
		}
		
		/// <summary>
		/// The port name is "COM" plus the stored number, so 3 gives "COM3". Only values above zero
		/// are used, so -1 and 0 are logged and no port is opened. inovonicsConnected is set only
		/// after Open succeeds; on failure the port is closed again.
		/// </summary>
		private void InovonicsOpenCommPort()
		{
			try
			{
				if (!spInovonics.IsOpen)
				{
					int commPort = InovonicsGetCommPort();
					if (commPort > 0)
					{
						spInovonics.PortName = "COM" + commPort.ToString();
						spInovonics.Open();
						inovonicsConnected = true;
					}
					else
					{
						GlobalClass.DebugData("InovonicsOpenCommPort() - No comm port settings - commPort=" + commPort.ToString());
					}
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsOpenCommPort() - Error:" + e.Message);
				this.InovonicsCloseCommPort();
			}
		}
		
		/// <summary>
		/// Closes only an open port and logs errors instead of throwing, since it is called from
		/// the catch in InovonicsOpenCommPort.
		/// </summary>
		private void InovonicsCloseCommPort()
		{
			try
			{
				if (spInovonics.IsOpen)
				{
					spInovonics.Close();
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsCloseCommPort() - Error:" + e.Message);
			}
		}
		
		/// <summary>
		/// A positive id sends "INVR True" or "INVR False" to that entry, zero sends it to all
		/// entries, and a negative id sends nothing.
		/// </summary>
		public void InovonicsSendReceiverStatus(int toEntryId)
		{
			if (toEntryId > 0)
			{
				this.SendToEntry(toEntryId, "INVR " + inovonicsConnected.ToString());
			}
			else if (toEntryId == 0)
			{
				this.SendToAllEntries("INVR " + inovonicsConnected.ToString(), 0);
				return;
			}
			return;
		}
		
		/// <summary>
		/// Only arms the timer; the retry itself runs in InovonicsConnectTimer.
		/// </summary>
		private void InovonicsNoReceiver()
		{
			tmrInovonicsConnect.Enabled = true;
		}
		
		/// <summary>
		/// Disabling first makes the timer one-shot. If the connect fails again, InovonicsConnect
		/// re-arms it through InovonicsNoReceiver, which retries at the timer's interval until
		/// connected.
		/// </summary>
		private void InovonicsConnectTimer(object source, ElapsedEventArgs e)
		{
			tmrInovonicsConnect.Enabled = false;
			if (!inovonicsConnected)
			{
				this.InovonicsConnect();
			}
		}
		
		/// <summary>
		/// Returns a device with its id set and the stored fields copied in; NULL columns leave the
		/// fields as constructed. When no row exists, a row holding only the id is inserted and the
		/// fresh object is returned, so a new device's first frame is compared against the object's
		/// initial values. On error the partly filled object is still returned.
		/// </summary>
		private InovonicsDevice GetInovonicsDevice(long id)
		{
			InovonicsDevice d = new InovonicsDevice();
			d.id = id;
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand("Select input1, input2, tamper, resetReceived, lowBattery, lastMessage From InovonicsDevices Where id = " + id.ToString(), cn);
				SqlDataReader r = c.ExecuteReader();
				if (r.Read())
				{
					d.id = id;
					if (!r.IsDBNull(0))
					{
						d.input1 = r.GetBoolean(0);
					}
					if (!r.IsDBNull(1))
					{
						d.input2 = r.GetBoolean(1);
					}
					if (!r.IsDBNull(2))
					{
						d.tamper = r.GetBoolean(2);
					}
					if (!r.IsDBNull(3))
					{
						d.resetReceived = r.GetDateTime(3);
					}
					if (!r.IsDBNull(4))
					{
						d.lowBattery = r.GetBoolean(4);
					}
					if (!r.IsDBNull(5))
					{
						d.lastMessage = r.GetDateTime(5);
					}
				}
				else
				{
					GlobalClass.SQLExecute("Insert Into InovonicsDevices (id) Values (" + id.ToString() + ")");
				}
				r.Close();
				r.Dispose();
				c.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("GetInovonicsDevice() - Error:" + e.Message);
			}
			finally
			{
				cn.Dispose();
			}
			return d;
		}
		
		/// <summary>
		/// Counts device errors with argument -1 before and after the write. Only when the count
		/// changes does it send "IERR &lt;count&gt;" to all entries, on a thread-pool thread so the
		/// receive path is not held up. Booleans are written as 'True' or 'False'. Dates are
		/// written in current-culture text.
		/// </summary>
		private void InovonicsUpdateDevice(InovonicsDevice d)
		{
			int curErrors = InovonicsCountDeviceErrors(-1);
			string sql = "Update InovonicsDevices Set input1 = '" + d.input1.ToString() + "', input2 = '" + d.input2.ToString() + "', tamper = '" + d.tamper.ToString() + "', ";
			// resetReceived is written only for an accepted reset, so a debounced or absent reset
			// keeps the stored time.
			if (d.reset)
			{
				sql = sql + "resetReceived = '" + d.resetReceived.ToString() + "', ";
			}
			sql = sql + "lowBattery = '" + d.lowBattery.ToString() + "', lastMessage = '" + d.lastMessage.ToString() + "' Where id = " + d.id.ToString();
			GlobalClass.SQLExecute(sql);
			int newErrors = InovonicsCountDeviceErrors(-1);
			if (curErrors != newErrors)
			{
				ThreadPool.QueueUserWorkItem(delegate(object o) {
					SendToAllEntries("IERR " + newErrors.ToString(), 0);
				});
			}
		}
		
		/// <summary>
		/// Returns the number of entries the call was sent to; the result is 0 when the call is
		/// delayed, disabled, ignored or fails. A non-empty pending replays a stored pending call:
		/// it is sent as IN2P instead of IN2U and skips logging and notifications. noDelay, set by
		/// the delay timer tick, forces immediate handling.
		/// </summary>
		private int InovonicsInputCall(long deviceId, string callType, bool active, string pending, bool noDelay)
		{
			int n = 0;
			try
			{
				// A device with no type (0) is dropped. So is a type with no settings row, which
				// shows as a deviceTypeId mismatch because InovonicsInputSettings sets that field
				// only when it reads a row.
				long deviceTypeId = GetInovonicsDeviceType(deviceId);
				if (deviceTypeId == 0)
				{
					GlobalClass.DebugData("InovonicsInputCall - no deviceTypeId for deviceId " + deviceId.ToString());
					return 0;
				}
				InovonicsInput iic = InovonicsInputSettings(deviceTypeId);
				if (iic.deviceTypeId != deviceTypeId)
				{
					GlobalClass.DebugData("InovonicsInputCall - deviceTypeId " + deviceTypeId.ToString() + " not found");
					return 0;
				}
				if (!iic.disable)
				{
					// For contact type "M" only activations go on; for any other type both the
					// active and inactive edges are handled.
					if (active || iic.contactType != "M")
					{
						// A first activation whose type has a delay starts a timer and returns 0
						// with nothing else done; the tick later replays it with noDelay. For
						// example, delaySeconds 5 gives an Interval of 5000 ms.
						if (active && iic.delaySeconds > 0 && pending == "" && !noDelay)
						{
							InovonicsInputCallTimer t = new InovonicsInputCallTimer(deviceId, callType);
							inovonicsInputCallTimers.Add(t);
							t.Elapsed += new ElapsedEventHandler(InovonicsInputCallTimer_Tick);
							t.Interval = iic.delaySeconds * 1000;
							t.Enabled = true;
						}
						else
						{
							// For contact type "L", a release that arrives while the delay timer
							// for the same device and call type is still running cancels that
							// timer and stops here, so a short activation never reaches any entry.
							if (!active && iic.contactType == "L" && iic.delaySeconds > 0 && pending == "" && CheckForInovonicsInputCallTimer(deviceId, callType))
							{
								return 0;
							}
							if (iic.displayAtEntries != "")
							{
								// displayAtEntries is a comma-separated list of entry ids. A
								// non-numeric item makes Convert.ToInt32 throw, and the catch then
								// ends the whole call.
								string[] a = iic.displayAtEntries.Split(new char[] { ',' });
								string sendCmd;
								long callId = 0;
								string msg = "";
								if (pending == "")
								{
									sendCmd = "IN2U ";
								}
								else
								{
									sendCmd = "IN2P ";
								}
								for (int i = 0; i < a.Length; i++)
								{
									int entryId = Convert.ToInt32(a[i]);
									long cIndex = GetCIndex(entryId);
									// Entries with no connection index are skipped and not
									// counted. An activation saves one call row, at the first
									// reachable entry, so every entry gets the same callId, while
									// a release sends callId -1. The fields are joined with
									// GlobalClass.sepChar, and the message is built once and
									// reused.
									if (cIndex > 0)
									{
										if (active)
										{
											if (callId == 0)
											{
												callId = InovonicsSaveInputCall(deviceId, callType);
											}
										}
										else
										{
											callId = -1;
										}
										if (msg == "")
										{
											msg = sendCmd + callId.ToString() + GlobalClass.sepChar.ToString() + deviceId.ToString() + GlobalClass.sepChar.ToString() + callType + GlobalClass.sepChar.ToString() + active.ToString() + GlobalClass.sepChar.ToString() + pending;
										}
										SendToEntry_Index(cIndex, msg);
										n++;
									}
								}
								// When no entry took a new call, it is stored as pending. An "L"
								// activation replaces every pending row for the device and call
								// type. Other types replace only rows from the last five minutes.
								// An "L" release with no entry removes the pending row.
								if (n == 0 && pending == "")
								{
									if (active)
									{
										if (iic.contactType == "L")
										{
											InovonicsAddToPendingCalls(deviceId, callType, false);
										}
										else
										{
											InovonicsAddToPendingCalls(deviceId, callType, true);
										}
									}
									else
									{
										if (iic.contactType == "L")
										{
											InovonicsRemovePendingCall(deviceId, callType);
										}
									}
								}
							}
							else if (active)
							{
								InovonicsSaveInputCall(deviceId, callType);
							}
							// Logging and notifications run only for live calls, never for pending
							// replays. With logEvent "Y", activations are logged, and so are
							// releases of "L" contacts.
							if (pending == "")
							{
								if (iic.logEvent == "Y")
								{
									if (active)
									{
										DBLog(0, "Wireless Input Call", callType + " " + deviceId.ToString());
									}
									else if (!active && iic.contactType == "L")
									{
										DBLog(0, "Wireless Input Reset", callType + " " + deviceId.ToString());
									}
								}
								if (active)
								{
									// The resident id is looked up only when some notification
									// needs it. CS uses csDaysTimesWaitSec when the settings found
									// the days-and-times schedule active, otherwise csWaitSec.
									// Family email goes out at once with no direct address.
									long resId = 0;
									if (iic.sendToPagers || iic.sendToEmails || iic.sendToCS || iic.notifyFamily)
									{
										resId = this.InovonicsGetResidentID(deviceId);
									}
									if (iic.sendToPagers)
									{
										InovonicsSendPage(deviceId, callType, iic.capcode, resId, iic.descr, iic.pagerWaitSec, "");
									}
									if (iic.sendToEmails)
									{
										InovonicsSendEmail(deviceId, callType, iic.email, resId, iic.descr, false, iic.emailWaitSec, "");
									}
									if (iic.sendToCS)
									{
										if (iic.csDaysTimes)
										{
											InovonicsSendCS(deviceId, callType, resId, iic.csDaysTimesWaitSec);
										}
										else
										{
											InovonicsSendCS(deviceId, callType, resId, iic.csWaitSec);
										}
									}
									if (iic.notifyFamily)
									{
										InovonicsSendEmail(deviceId, callType, "", resId, iic.descr, true, 0, "");
									}
								}
								else if (iic.contactType == "L")
								{
									long resId = 0;
									if (iic.emailReset || iic.pagerReset)
									{
										resId = this.InovonicsGetResidentID(deviceId);
									}
									if (iic.sendToPagers)
									{
										if (!InovonicsCheckForPagerTimer(deviceId, callType, false))
										{
											if (iic.pagerReset)
											{
												string msg = "*CALL RESET* " + iic.descr;
												InovonicsSendPage(deviceId, callType, iic.capcode, resId, msg, 0, "");
											}
										}
									}
									if (iic.sendToEmails)
									{
										if (!InovonicsCheckForEmailTimer(deviceId, callType, false))
										{
											if (iic.emailReset)
											{
												string msg = "*CALL RESET* " + iic.descr;
												InovonicsSendEmail(deviceId, callType, iic.email, resId, msg, false, 0, "");
											}
										}
									}
									if (iic.sendToCS)
									{
										InovonicsCheckForCSTimer(deviceId, callType);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsInputCall - Error:" + e.Message);
			}
			return n;
		}
		
		/// <summary>
		/// Returns the device's deviceTypeId, or 0 when there is no row, the column is NULL or an
		/// error occurs; GetInt64 expects a bigint column.
		/// </summary>
		private long GetInovonicsDeviceType(long deviceId)
		{
			long x = 0;
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand("Select deviceTypeId From InovonicsDevices Where id = " + deviceId.ToString(), cn);
				SqlDataReader r = c.ExecuteReader();
				if (r.Read())
				{
					if (!r.IsDBNull(0))
					{
						x = r.GetInt64(0);
					}
				}
				r.Close();
				r.Dispose();
				c.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("GetInovonicsDeviceType() - Error:" + e.Message);
			}
			finally
			{
				cn.Dispose();
			}
			return x;
		}
		
		/// <summary>
		/// Reads all type settings in one query; deviceTypeId is set only when a row exists, which
		/// callers use to detect a missing type. Dependent columns such as the capcode, wait, ack
		/// and reset flags are read only when their parent send flag is on, and each wait-seconds
		/// value only when its wait flag is on. csDaysTimes is then replaced by CSDaysTimesActive,
		/// so it stays true only when the flag is set and that check passes.
		/// </summary>
		private InovonicsInput InovonicsInputSettings(long deviceTypeId)
		{
			InovonicsInput iic = new InovonicsInput();
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand("Select disable, delaySeconds, displayAtEntries, contactType, logEvent, descr, sendToPagers, capcode, pagerWait, pagerWaitSec, pagerAck, pagerReset, sendToEmails, email, emailWait, emailWaitSec, emailAck, emailReset, sendToCS, csWait, csWaitSec, csDaysTimes, csDaysTimesWaitSec, notifyFamily From InovonicsDeviceTypes Where id = " + deviceTypeId.ToString(), cn);
				SqlDataReader r = c.ExecuteReader();
				if (r.Read())
				{
					iic.deviceTypeId = deviceTypeId;
					if (r["disable"] != System.DBNull.Value)
					{
						iic.disable = Convert.ToBoolean(r["disable"]);
					}
					if (r["delaySeconds"] != System.DBNull.Value)
					{
						// Convert.ToInt16 limits delaySeconds to -32768..32767; InovonicsInputCall
						// multiplies it by 1000 for the timer interval.
						iic.delaySeconds = Convert.ToInt16(r["delaySeconds"]);
					}
					if (r["displayAtEntries"] != System.DBNull.Value)
					{
						iic.displayAtEntries = Convert.ToString(r["displayAtEntries"]);
					}
					if (r["contactType"] != System.DBNull.Value)
					{
						iic.contactType = Convert.ToString(r["contactType"]);
					}
					if (r["logEvent"] != System.DBNull.Value)
					{
						iic.logEvent = Convert.ToString(r["logEvent"]);
					}
					if (r["descr"] != System.DBNull.Value)
					{
						iic.descr = Convert.ToString(r["descr"]);
					}
					if (r["sendToPagers"] != System.DBNull.Value)
					{
						iic.sendToPagers = Convert.ToBoolean(r["sendToPagers"]);
					}
					if (iic.sendToPagers)
					{
						if (r["capcode"] != System.DBNull.Value)
						{
							iic.capcode = Convert.ToString(r["capcode"]);
						}
						if (r["pagerWait"] != System.DBNull.Value)
						{
							iic.pagerWait = Convert.ToBoolean(r["pagerWait"]);
						}
						if (iic.pagerWait && r["pagerWaitSec"] != System.DBNull.Value)
						{
							iic.pagerWaitSec = Convert.ToInt32(r["pagerWaitSec"]);
						}
						if (r["pagerAck"] != System.DBNull.Value)
						{
							iic.pagerAck = Convert.ToBoolean(r["pagerAck"]);
						}
						if (r["pagerReset"] != System.DBNull.Value)
						{
							iic.pagerReset = Convert.ToBoolean(r["pagerReset"]);
						}
					}
					if (r["sendToEmails"] != System.DBNull.Value)
					{
						iic.sendToEmails = Convert.ToBoolean(r["sendToEmails"]);
					}
					if (iic.sendToEmails)
					{
						if (r["email"] != System.DBNull.Value)
						{
							iic.email = Convert.ToString(r["email"]);
						}
						if (r["emailWait"] != System.DBNull.Value)
						{
							iic.emailWait = Convert.ToBoolean(r["emailWait"]);
						}
						if (iic.emailWait && r["emailWaitSec"] != System.DBNull.Value)
						{
							iic.emailWaitSec = Convert.ToInt32(r["emailWaitSec"]);
						}
						if (r["emailAck"] != System.DBNull.Value)
						{
							iic.emailAck = Convert.ToBoolean(r["emailAck"]);
						}
						if (r["emailReset"] != System.DBNull.Value)
						{
							iic.emailReset = Convert.ToBoolean(r["emailReset"]);
						}
					}
					if (r["sendToCS"] != System.DBNull.Value)
					{
						iic.sendToCS = Convert.ToBoolean(r["sendToCS"]);
					}
					if (iic.sendToCS)
					{
						if (r["csWait"] != System.DBNull.Value)
						{
							iic.csWait = Convert.ToBoolean(r["csWait"]);
						}
						if (iic.csWait && r["csWaitSec"] != System.DBNull.Value)
						{
							iic.csWaitSec = Convert.ToInt32(r["csWaitSec"]);
						}
						if (r["csDaysTimes"] != System.DBNull.Value)
						{
							iic.csDaysTimes = Convert.ToBoolean(r["csDaysTimes"]);
						}
						if (iic.csDaysTimes)
						{
							if (r["csDaysTimesWaitSec"] != System.DBNull.Value)
							{
								iic.csDaysTimesWaitSec = Convert.ToInt32(r["csDaysTimesWaitSec"]);
							}
							iic.csDaysTimes = CSDaysTimesActive(deviceTypeId, false);
						}
					}
					if (r["notifyFamily"] != System.DBNull.Value)
					{
						iic.notifyFamily = Convert.ToBoolean(r["notifyFamily"]);
					}
				}
				r.Close();
				r.Dispose();
				c.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsInputSettings - Error:" + e.Message);
			}
			finally
			{
				cn.Dispose();
			}
			return iic;
		}
		
		/// <summary>
		/// Acts once: it disables the timer, replays the call as active with noDelay so it is not
		/// delayed again, then removes the timer from inovonicsInputCallTimers and disposes it.
		/// System.Timers.Timer raises Elapsed on a thread-pool thread.
		/// </summary>
		private void InovonicsInputCallTimer_Tick(object source, ElapsedEventArgs e)
		{
			try
			{
				InovonicsInputCallTimer t = (InovonicsInputCallTimer)source;
				t.Enabled = false;
				InovonicsInputCall(t.deviceId, t.callType, true, "", true);
				inovonicsInputCallTimers.Remove(t);
				t.Dispose();
			}
			catch (Exception ex)
			{
				GlobalClass.DebugData("InovonicsInputCallTimer_Tick Error - " + ex.Message);
			}
		}
		
		/// <summary>
		/// Returns resId from the first InovonicsResDevices row linked to the device, or 0 when
		/// there is none or an error occurs.
		/// </summary>
		private long InovonicsGetResidentID(long deviceId)
		{
			long residentId = 0;
			string sql = "Select resId From InovonicsResDevices Where deviceId = " + deviceId.ToString();
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand(sql, cn);
				SqlDataReader r = c.ExecuteReader();
				if (r.Read())
				{
					residentId = r.GetInt64(0);
				}
				r.Close();
				r.Dispose();
				c.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsGetResidentID Error - " + e.Message);
			}
			finally
			{
				cn.Dispose();
			}
			return residentId;
		}
		
		/// <summary>
		/// Both finds and cancels: it takes the first timer matching the device and call type,
		/// stops it, removes it from the list, disposes it and returns true.
		/// </summary>
		private bool CheckForInovonicsInputCallTimer(long deviceId, string callType)
		{
			bool x = false;
			try
			{
				InovonicsInputCallTimer t = inovonicsInputCallTimers.Find(delegate(InovonicsInputCallTimer m) {
					return m.deviceId == deviceId && m.callType == callType;
				});
				if (t != null)
				{
					t.Enabled = false;
					inovonicsInputCallTimers.Remove(t);
					t.Dispose();
					x = true;
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("CheckForInovonicsInputCallTimer Error - " + e.Message);
			}
			return x;
		}
		
		/// <summary>
		/// Inserts the call with the server's time and returns the new identity, read through
		/// SCOPE_IDENTITY cast to int, or 0 on error. A null callType is stored as an empty string.
		/// </summary>
		private long InovonicsSaveInputCall(long deviceId, string callType)
		{
			long callId = 0;
			string sql = "Insert Into InovonicsInputCalls (callTime, deviceId, callType) Values (GetDate(), " + deviceId.ToString() + ", @callType); Select Cast(SCOPE_IDENTITY() As int);";
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand(sql, cn);
				c.Parameters.AddWithValue("@callType", callType ?? "");
				callId = (int)c.ExecuteScalar();
				c.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsSaveInputCall - Error:" + e.Message);
			}
			finally
			{
				cn.Dispose();
			}
			return callId;
		}
		
		/// <summary>
		/// With checkDate, only rows for the same device and call type from the last five minutes
		/// are deleted before the insert, so older ones remain. Without it, all rows for that pair
		/// go, leaving one. The cutoff is written in current-culture text, and both statements run
		/// as one batch.
		/// </summary>
		private void InovonicsAddToPendingCalls(long deviceId, string callType, bool checkDate)
		{
			string sql;
			if (checkDate)
			{
				DateTime t = DateTime.Now.Subtract(new TimeSpan(0, 5, 0));
				sql = "Delete From InovonicsPendingCalls Where deviceId = " + deviceId.ToString() + " And callType = '" + callType + "' And callDateTime >= '" + t + "';";
			}
			else
			{
				sql = "Delete From InovonicsPendingCalls Where deviceId = " + deviceId.ToString() + " And callType = '" + callType + "';";
			}
			sql = sql + "Insert Into InovonicsPendingCalls (deviceId, callDateTime, callType) Values (" + deviceId.ToString() + ", GetDate(), '" + callType + "');";
			GlobalClass.SQLExecute(sql);
		}
		
		/// <summary>
		/// Deletes every pending row for the device and call type.
		/// </summary>
		private void InovonicsRemovePendingCall(long deviceId, string callType)
		{
			string sql = "Delete From InovonicsPendingCalls Where deviceId = " + deviceId.ToString() + " And callType = '" + callType + "';";
			GlobalClass.SQLExecute(sql);
		}
		
		/// <summary>
		/// An empty msg builds fresh text from the resident info; a msg passed in from a timer is
		/// used as is, so a delayed page keeps its original time. Without a wait, it pages the
		/// given capcode if one is set, plus the capcode of each resident linked in InovonicsPagers
		/// to the device's type; residents without a capcode are skipped.
		/// </summary>
		private void InovonicsSendPage(long deviceId, string callType, string capcode, long resId, string descr, int pagerWaitSec, string msg)
		{
			if (msg == "")
			{
				string name, location, phone;
				this.GetResidentInfo(resId, out name, out location, out phone);
				if (name != "")
				{
					name = name + " - ";
				}
				if (location != "")
				{
					location = location + " - ";
				}
				// Format is "descr - name - location - M/d/yy h:mm tt". Empty parts are skipped with
				// their separator.
				msg = descr + " - " + name + location + DateTime.Now.ToString("M/d/yy h:mm tt");
			}
			// The text is stored in the timer; for example, 30 seconds gives 30000 ms, and the
			// tick resends it with a wait of 0 so it goes out.
			if (pagerWaitSec > 0)
			{
				InovonicsPagerTimer t = new InovonicsPagerTimer(deviceId, callType, capcode, resId, msg);
				inovonicsPagerTimers.Add(t);
				t.Elapsed += new ElapsedEventHandler(InovonicsPagerTimer_Tick);
				t.Interval = pagerWaitSec * 1000;
				t.Enabled = true;
			}
			else
			{
				if (capcode != "")
				{
					SendPage(capcode, msg);
				}
				SqlConnection cn = new DatabaseConnection().cn;
				try
				{
					long deviceTypeId = GetInovonicsDeviceType(deviceId);
					SqlCommand c = new SqlCommand("Select resId From InovonicsPagers Where deviceTypeId = " + deviceTypeId.ToString(), cn);
					SqlDataReader r = c.ExecuteReader();
					while (r.Read())
					{
						long resId2 = Convert.ToInt64(r["resId"]);
						string capcode2 = GetCapcode(resId2);
						if (capcode2 != "")
						{
							SendPage(capcode2, msg);
						}
					}
					r.Close();
					r.Dispose();
					c.Dispose();
				}
				catch (Exception e)
				{
					GlobalClass.DebugData("InovonicsSendPage Error - " + e.Message);
				}
				finally
				{
					cn.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Acts once: it disables the timer, sends the stored text with no wait, then removes the
		/// timer from the list and disposes it.
		/// </summary>
		private void InovonicsPagerTimer_Tick(object source, ElapsedEventArgs e)
		{
			try
			{
				InovonicsPagerTimer t = (InovonicsPagerTimer)source;
				t.Enabled = false;
				InovonicsSendPage(t.deviceId, t.callType, t.capcode, t.resId, "", 0, t.msg);
				inovonicsPagerTimers.Remove(t);
				t.Dispose();
			}
			catch (Exception ex)
			{
				GlobalClass.DebugData("InovonicsPagerTimer_Tick Error - " + ex.Message);
			}
		}
		
		/// <summary>
		/// A timer matches on the resident looked up now, the device and the call type. With
		/// dontDisposeTimer the timer is stopped but stays in the list. Returns true when a timer
		/// was found.
		/// </summary>
		private bool InovonicsCheckForPagerTimer(long deviceId, string callType, bool dontDisposeTimer)
		{
			bool found = false;
			long resId = this.InovonicsGetResidentID(deviceId);
			try
			{
				InovonicsPagerTimer t = inovonicsPagerTimers.Find(delegate(InovonicsPagerTimer m) {
					return m.resId == resId && m.deviceId == deviceId && m.callType == callType;
				});
				if (t != null)
				{
					t.Enabled = false;
					if (!dontDisposeTimer)
					{
						inovonicsPagerTimers.Remove(t);
						t.Dispose();
					}
					found = true;
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsCheckForPagerTimer Error - " + e.Message);
			}
			return found;
		}
		
		/// <summary>
		/// Maps a saved call id to its device and call type through InovonicsInputCalls, then
		/// checks the pager timer; false when there is no row or an error occurs.
		/// </summary>
		public bool InovonicsCheckForPagerTimer_CallId(long id, bool dontDisposeTimer)
		{
			bool found = false;
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand("Select deviceId, callType From InovonicsInputCalls Where id = " + id.ToString(), cn);
				SqlDataReader r = c.ExecuteReader();
				if (r.Read())
				{
					long deviceId = r.GetInt64(0);
					string callType = r.GetString(1);
					found = InovonicsCheckForPagerTimer(deviceId, callType, dontDisposeTimer);
				}
				r.Close();
				r.Dispose();
				c.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsCheckForPagerTimer_CallId Error - " + e.Message);
			}
			finally
			{
				cn.Dispose();
			}
			return found;
		}
		
		/// <summary>
		/// An empty descr falls back to a fixed default. The built body is descr, a blank line, any
		/// name, location and phone lines, and an extra blank line when any of those exist, then a
		/// fixed closing sentence. For example, a name "A" with no location or phone gives descr,
		/// "\n\n", "A\n", "\n", then the closing sentence.
		/// </summary>
		private void InovonicsSendEmail(long deviceId, string callType, string email, long resId, string descr, bool family, int emailWaitSec, string msg)
		{
			if (descr == "")
			{
				descr = "PelviRio";
			}
			string name, location, phone;
			if (msg == "")
			{
				this.GetResidentInfo(resId, out name, out location, out phone);
				if (name != "")
				{
					name = name + "\n";
				}
				if (location != "")
				{
					location = location + "\n";
				}
				if (phone != "")
				{
					phone = phone + "\n";
				}
				if (name + location + phone != "")
				{
					phone = phone + "\n";
				}
				msg = descr + "\n\n" + name + location + phone + "This message was automatically sent from PelviRio.";
			}
			// The timer keeps descr, the body and the family flag; its tick resends with a wait of
			// 0.
			if (emailWaitSec > 0)
			{
				InovonicsEmailTimer t = new InovonicsEmailTimer(deviceId, callType, email, resId, descr, msg) { family = family };
				inovonicsEmailTimers.Add(t);
				t.Elapsed += new ElapsedEventHandler(InovonicsEmailTimer_Tick);
				t.Interval = emailWaitSec * 1000;
				t.Enabled = true;
			}
			else
			{
				// The direct address is mailed first, then each non-empty address returned by the
				// query. @deviceTypeId is added in both modes; the family query does not use it.
				// The WHERE on B keeps only recipients linked to the type.
				if (email != "")
				{
					SendEmail(email, "", descr, msg, 0, "", "", "");
				}
				SqlConnection cn = new DatabaseConnection().cn;
				try
				{
					string sql = "";
					// Family mode mails the family addresses of the resident. Otherwise it mails
					// recipients linked to this device's type.
					if (family)
					{
						sql = "Select email From NotificationF Where resId = " + resId.ToString();
					}
					else
					{
						sql = "Select A.email From Notification As A Left Join InovonicsEmails As B On A.resId = B.resId Where B.deviceTypeId = @deviceTypeId";
					}
					SqlCommand c = new SqlCommand(sql, cn);
					c.Parameters.AddWithValue("@deviceTypeId", GetInovonicsDeviceType(deviceId));
					SqlDataReader r = c.ExecuteReader();
					while (r.Read())
					{
						string email2 = "";
						if (r["email"] != System.DBNull.Value)
						{
							email2 = Convert.ToString(r["email"]);
						}
						if (email2 != "")
						{
							SendEmail(email2, "", descr, msg, 0, "", "", "");
						}
					}
					r.Close();
					r.Dispose();
					c.Dispose();
				}
				catch (Exception e)
				{
					GlobalClass.DebugData("InovonicsSendEmail Error - " + e.Message);
				}
				finally
				{
					cn.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Acts once: it disables the timer, sends the stored email with no wait, then removes and
		/// disposes the timer.
		/// </summary>
		private void InovonicsEmailTimer_Tick(object source, ElapsedEventArgs e)
		{
			try
			{
				InovonicsEmailTimer t = (InovonicsEmailTimer)source;
				t.Enabled = false;
				InovonicsSendEmail(t.deviceId, t.callType, t.email, t.resId, t.descr, t.family, 0, t.msg);
				inovonicsEmailTimers.Remove(t);
				t.Dispose();
			}
			catch (Exception ex)
			{
				GlobalClass.DebugData("InovonicsEmailTimer_Tick Error - " + ex.Message);
			}
		}
		
		/// <summary>
		/// Works like the pager check: it matches on resident, device and call type, and with
		/// dontDisposeTimer only stops the timer.
		/// </summary>
		private bool InovonicsCheckForEmailTimer(long deviceId, string callType, bool dontDisposeTimer)
		{
			bool found = false;
			long resId = InovonicsGetResidentID(deviceId);
			try
			{
				InovonicsEmailTimer t = inovonicsEmailTimers.Find(delegate(InovonicsEmailTimer m) {
					return m.resId == resId && m.deviceId == deviceId && m.callType == callType;
				});
				if (t != null)
				{
					t.Enabled = false;
					if (!dontDisposeTimer)
					{
						inovonicsEmailTimers.Remove(t);
						t.Dispose();
					}
					found = true;
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsCheckForEmailTimer Error - " + e.Message);
			}
			return found;
		}
		
		/// <summary>
		/// Maps a saved call id to its device and call type, then checks the email timer; false
		/// when there is no row or an error occurs.
		/// </summary>
		public bool InovonicsCheckForEmailTimer_CallId(long id, bool dontDisposeTimer)
		{
			bool found = false;
			SqlConnection cn = new DatabaseConnection().cn;
			try
			{
				SqlCommand c = new SqlCommand("Select deviceId, callType From InovonicsInputCalls Where id = " + id.ToString(), cn);
				SqlDataReader r = c.ExecuteReader();
				if (r.Read())
				{
					long deviceId = r.GetInt64(0);
					string callType = r.GetString(1);
					found = InovonicsCheckForEmailTimer(deviceId, callType, dontDisposeTimer);
				}
				r.Close();
				r.Dispose();
				c.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("InovonicsCheckForEmailTimer_CallId Error - " + e.Message);
			}
			finally
			{
				cn.Dispose();
			}
			return found;
		}
		
		/// <summary>
		/// With a wait, a timer handled by InovonicsCSTimer_Tick keeps the device, call type and
		/// resident. Otherwise it looks up the resident's suite and zone and calls SendCS at once.
		/// </summary>
		private void InovonicsSendCS(long deviceId, string callType, long resId, int csWaitSec)
		{
			if (csWaitSec > 0)
			{
				InovonicsCSTimer t = new InovonicsCSTimer(deviceId, callType, resId);
				inovonicsCSTimers.Add(t);
				t.Elapsed += new ElapsedEventHandler(InovonicsCSTimer_Tick);
				t.Interval = csWaitSec * 1000;
				t.Enabled = true;
			}
			else
			{
				string zone;
				string suite = GetResidentSuite(resId, out zone);
				SendCS(suite, zone);
			}
		}
	}
}
