/*
 * Sends notification emails and drives an STR call bus. Emails take their sender, server and
 * wording from the Settings row. Calls go out as small byte packets through STRSendPacket, and
 * incoming status, button and input events become text messages for connected entry clients. A
 * database entry reaches its live client through the cIndex stored in the Entries table, which is
 * the key into clientsList. The GlobalClass fields strCallEntry, strTT33Station and
 * strActiveCallAddr1/2 hold the current call: STRMakeCall and STRTT33Call set them, and
 * STRStatusReceived and STRCancelCall change them. Bus events flow from STRCallRequest to
 * STRCallButton or STRInputCall, which notify entries, queue pending calls, start timers or send
 * pages, emails and central-station calls.
 */
using System;
using System.Text;
using System.Timers;
using System.Collections;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Data;
using System.Threading;
using System.ServiceProcess;
using System.Configuration.Install;
using Chilkat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Ports;
using System.Dynamic;

namespace ValbeVio
{
	public partial class ValbeVio : ServiceBase
	{
		#region Email
		/// <summary>
		/// Reads the first Settings row and resolves the sender, server, credentials, subject and
		/// message. A non-empty inEmailSubject or inEmailMsg is returned unchanged. An empty one is
		/// replaced by the stored template with its #placeholders# filled in. For example, "Parcel
		/// for #name# at #location#" with residentName "Unit 12", a settings name of "Lobby" and an
		/// entryId whose entry name is "North" becomes "Parcel for Unit 12 at Lobby - North".
		/// </summary>
		void GetEmailSettings(String inEmailSubject, String inEmailMsg, String residentName, String packageType, String trackingCode, Int32 entryId, out String emailAddress, out String emailServer, out Boolean sendCarbonCopy, out String emailUsername, out String emailPassword, out String emailSubject, out String emailMsg)
		{

			// Every out parameter is given a value before the try block, as C# requires, so an
			// empty table or a failed query still returns empty strings and false rather than
			// leaving them unassigned.
			emailAddress = "";
			emailServer = "";
			sendCarbonCopy = false;
			emailUsername = "";
			emailPassword = "";
			emailSubject = "";
			emailMsg = "";

			// The settings name is used only to build the #location# text.
			String logoName = "";

			// Each lookup builds its own DatabaseConnection, and the finally block disposes it
			// whether or not the query succeeds.
			DatabaseConnection dc = new DatabaseConnection();
			SqlConnection cn = dc.cn;
			try
			{
				SqlCommand cmd = new SqlCommand("Select name, emailAddress, emailServer, sendCarbonCopy, emailUsername, emailPassword, emailSubject, emailMsg From Settings", cn);
				SqlDataReader dr = cmd.ExecuteReader();

				// Only the first row is read; any further rows in Settings are ignored.
				if (dr.Read()) // should only be one record
				{

					if (dr["name"] != DBNull.Value)
					{
						logoName = Convert.ToString(dr["name"]);
					}
					if (dr["emailAddress"] != DBNull.Value)
					{
						emailAddress = Convert.ToString(dr["emailAddress"]);
					}
					if (dr["emailServer"] != DBNull.Value)
					{
						emailServer = Convert.ToString(dr["emailServer"]);
					}
					if (dr["sendCarbonCopy"] != DBNull.Value)
					{
						sendCarbonCopy = Convert.ToBoolean(dr["sendCarbonCopy"]);
					}
					if (dr["emailUsername"] != DBNull.Value)
					{
						emailUsername = Convert.ToString(dr["emailUsername"]);
					}
					if (dr["emailPassword"] != DBNull.Value)
					{
						emailPassword = Convert.ToString(dr["emailPassword"]);
					}

					// The template is used only when the caller passes an empty subject; caller
					// text is never scanned for placeholders.
					if (inEmailSubject == "")
					{
						if (dr["emailSubject"] != DBNull.Value)
						{
							emailSubject = Convert.ToString(dr["emailSubject"]);
						}
						emailSubject = emailSubject.Replace("#name#", residentName);
						// The date uses an abbreviated month name with the day, and the time uses
						// a 12-hour clock with AM/PM. Both are taken from the local clock when the
						// email is built.
						emailSubject = emailSubject.Replace("#date#", DateTime.Now.ToString("MMM d"));
						emailSubject = emailSubject.Replace("#time#", DateTime.Now.ToString("h:mm tt"));
						
						// A positive entryId adds " - " and the entry's name after the settings
						// name. An entryId of zero or below gives the settings name alone.
						if (entryId > 0)
						{
							emailSubject = emailSubject.Replace("#location#", (logoName + " - " + GetEntryName(entryId)));							
						}
						else
						{
							emailSubject = emailSubject.Replace("#location#", logoName);
						}
						emailSubject = emailSubject.Replace("#type#", packageType);
						emailSubject = emailSubject.Replace("#tracking#", trackingCode);
					}
					else
					{
						emailSubject = inEmailSubject;
					}

					// The message body follows the same rule as the subject: caller text wins, and
					// otherwise the stored template is filled with the same placeholders.
					if (inEmailMsg == "")
					{
						if (dr["emailMsg"] != DBNull.Value)
						{
							emailMsg = Convert.ToString(dr["emailMsg"]);
						}
						
						emailMsg = emailMsg.Replace("#name#", residentName);
						emailMsg = emailMsg.Replace("#date#", DateTime.Now.ToString("MMM d"));
						emailMsg = emailMsg.Replace("#time#", DateTime.Now.ToString("h:mm tt"));
						
						if (entryId > 0)
						{
							emailMsg = emailMsg.Replace("#location#", (logoName + " - " + GetEntryName(entryId)));							
						}
						else
						{
							emailMsg = emailMsg.Replace("#location#", logoName);
						}
						emailMsg = emailMsg.Replace("#type#", packageType);
						emailMsg = emailMsg.Replace("#tracking#", trackingCode);
						
					}
					else
					{
						emailMsg = inEmailMsg;
					}

				}
				dr.Close();
				dr.Dispose();
				cmd.Dispose();
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed, so the caller receives whatever out values were
				// set before the failure.
				GlobalClass.DebugData("GetEmailSettings Error - " + e.Message);
			}
			finally
			{
				cn.Dispose();
			}

		}

		/// <summary>
		/// Fills in the sender, server and templates from Settings and then queues the send, so
		/// this returns before any SMTP traffic happens. fromName stays empty, the port stays 0 and
		/// SSL stays false, which leaves SendEmailT to choose the port and encryption.
		/// </summary>
		public void SendEmail(String toEmail, String toName, String subject, String msg, Int32 entryId, String residentName, String packageType, String trackingCode)
		{
			String fromEmail, smtpServer, smtpUsername, smtpPassword;
			Boolean sendCC;

			String fromName="";
			Int32 smtpPort = 0;
			Boolean emailSSL = false;

			// C# copies subject and msg into the value parameters before the out parameters are
			// written. The template decision therefore sees the caller's text, and afterwards the
			// same variables hold the resolved text.
			GetEmailSettings(subject, msg, residentName, packageType, trackingCode, entryId, out fromEmail, out smtpServer, out sendCC, out smtpUsername, out smtpPassword, out subject, out msg);

			SendEmail(toEmail, toName, fromEmail, fromName, subject, msg, smtpServer, smtpUsername, smtpPassword, smtpPort, emailSSL, sendCC);
		}

		/// <summary>
		/// Hands the send to a thread-pool worker and discards its Boolean result. The try block
		/// only covers the queuing itself; failures during sending are handled inside SendEmailT.
		/// </summary>
		private void SendEmail(String toEmail, String toName, String fromEmail, String fromName, String subject, String msg, String smtpServer, String smtpUsername, String smtpPassword, Int32 smtpPort, Boolean emailSSL, Boolean sendCC)
		{
			try
			{
                ThreadPool.QueueUserWorkItem
                (
                    delegate
                    {
                        SendEmailT(toEmail, toName, fromEmail, fromName, subject, msg, smtpServer, smtpUsername, smtpPassword, smtpPort, emailSSL, sendCC);
                    }
                );

				
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("SendEmail() - Error:" + e.Message);
			}
		}
		
		/// <summary>
		/// Performs one synchronous SMTP send. It returns false if unlocking the component fails,
		/// if the send fails or if an exception occurs. It returns true only after the mail is sent
		/// and the connection is closed.
		/// </summary>
		private Boolean SendEmailT(String toEmail, String toName, String fromEmail, String fromName, String subject, String msg, String smtpServer, String smtpUsername, String smtpPassword, Int32 smtpPort, Boolean emailSSL, Boolean sendCC)
		{
			try
			{
				MailMan m = new MailMan();
				
				if (m.UnlockComponent("YOUR-CHILKAT-UNLOCK-CODE") == false)
				{
					return false;
				}

				
				// Set email server
				if (smtpPort == 0)
				{
					smtpPort = 25; // Default
				}

				// Null names are turned into empty strings so that the From formatting and the
				// AddTo/AddBcc calls below always receive a string.
				if (toName == null)
				{
					toName = "";
				}
				if (fromName == null)
				{
					fromName = "";
				}

				// Known host names, compared without regard to case, override whatever port was
				// chosen. Two of them also force SSL on, while the others change only the port.
				// For example, a port of 0 with an upper-case gmail host name ends as port 465
				// with SSL enabled.
				if (smtpServer.ToLower() == "smtp.gmail.com")
				{
					smtpPort = 465;
					emailSSL = true;
				}
				if (smtpServer.ToLower() == "smtp.mail.yahoo.com")
				{
					smtpPort = 465;
					emailSSL = true;
				}
				if (smtpServer.ToLower() == "smtp.aol.com")
				{
					smtpPort = 587;
				}
				if (smtpServer.ToLower() == "smtpout.secureserver.net")
				{
					smtpPort = 80;
				}

				
				m.SmtpHost = smtpServer;
				m.SmtpPort = smtpPort;
				m.SmtpSsl = emailSSL;
				m.SmtpUsername = smtpUsername;
				m.SmtpPassword = smtpPassword;


				Email email = new Email();
				// Create the email
				email.Subject = subject;
				email.Body = msg;

				// With a sender name the From line becomes "Name <address>"; without one it is
				// just "<address>".
				if (fromName != "")
				{
					email.From = fromName + " <" + fromEmail + ">";
				}
				else
				{
					email.From = "<" + fromEmail + ">";
				}

				// A comma-separated recipient string is split, and each piece is added as its own
				// To recipient under the same toName. For example, two addresses joined by one
				// comma give two To entries.
				if (toEmail.Contains(","))
				{
					String[] emails = toEmail.Split(new char[] {','});
                    for (int i = 0; i < emails.Length; i++)
                    {
                        email.AddTo(toName, emails[i]);
                    }


				}
				else
				{
					email.AddTo(toName, toEmail);

				}


				
				// The sendCarbonCopy setting adds the sender as a blind-copy recipient, not as a
				// visible CC.
				if (sendCC)
				{
					email.AddBcc(fromName, fromEmail);
				}


				if (m.SendEmail(email) == false)
				{
					return false;
				}

				// The SMTP connection is closed only after a successful send.
				m.CloseSmtpConnection();

			
				return true;
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("SendEmailT Error - " + e.Message);
				return false;
			}
		}
		#endregion

		/// <summary>
		/// Sets cIndex to 0 on every Entries row. Until a client stores a new index, GetCIndex
		/// returns 0 and SendToEntry sends nothing for that entry.
		/// </summary>
		void ResetEntryIndexes()
		{
				GlobalClass.SQLExecute ("Update Entries Set cIndex = 0;");
		}


		#region STR

		/// <summary>
		/// Records the calling entry as owner of the call and clears any TT33 station (-1 means
		/// none). It then builds an 8-byte packet: the fixed value at index 1, the addresses and
		/// call type at indexes 2 to 6, and index 0 and the last byte left at zero.
		/// </summary>
		public void STRMakeCall(Int64 fromAddr1, Int64 fromAddr2, Int64 toAddr1, Int64 toAddr2, Int32 callType, Int32 entryId)
		{
			GlobalClass.strCallEntry = entryId;
			GlobalClass.strTT33Station = -1;

			try
			{
				Byte[] b = new Byte[8];

				b[1] = 64;
				// Convert.ToByte throws OverflowException for any value outside 0 to 255. The
				// catch then logs it, and neither the packet nor the active-address broadcast goes
				// out.
				b[2] = Convert.ToByte(toAddr1);
				b[3] = Convert.ToByte(toAddr2);
				b[4] = Convert.ToByte(callType);
				b[5] = Convert.ToByte(fromAddr1);
				b[6] = Convert.ToByte(fromAddr2);

				STRSendPacket(b);

				// Announces the destination as the active call address to all entries; see
				// STRSetActiveAddr.
				STRSetActiveAddr(toAddr1, toAddr2);
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRMakeCall Error - " + e.Message);
			}
		}

		/// <summary>
		/// Records the TT33 station and calling entry, then sends a 7-byte packet holding the
		/// station and one destination address. Byte 5 is 0 when more addresses follow and 1 for
		/// the last one, so multi-device calls must send the last address with otherAddressesFollow
		/// false.
		/// </summary>
		public void STRTT33Call(Int64 station, Int64 toAddr1, Int64 toAddr2, Boolean otherAddressesFollow, Int32 entryId)
		{
			GlobalClass.strCallEntry = entryId;
			GlobalClass.strTT33Station = station;

			try
			{
				Byte[] b = new Byte[7];

				b[1] = 73;
				b[2] = Convert.ToByte(station);
				b[3] = Convert.ToByte(toAddr1);
				b[4] = Convert.ToByte(toAddr2);

				if (otherAddressesFollow)
				{
					b[5] = 0;
				}
				else
				{
					b[5] = 1;
				}

				STRSendPacket(b);
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRTT33Call Error - " + e.Message);
			}
		}

		/// <summary>
		/// Relays a raw status packet to the entry that owns the call as "STAT " followed by its
		/// decimal bytes. Byte 2 then picks the state change. A value of 0 clears the active
		/// address, and 4 sets it from bytes 3 and 4. A value of 6 does the same and also stores
		/// byte 5 as the TT33 station. Other values change nothing. A packet too short for the
		/// indexes used throws, and the exception is only logged.
		/// </summary>
		void STRStatusReceived(Byte[] br)
		{
			String s = ByteArrayToString(br);

			SendToEntry(GlobalClass.strCallEntry, "STAT " + s);

			try
			{
				switch (br[2])
				{
					case 0:
						STRSetActiveAddr(-1, -1);
						break;
					case 4:
						STRSetActiveAddr(br[3], br[4]);
						break;
					case 6:
						STRSetActiveAddr(br[3], br[4], br[5]);
						break;
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRStatusReceived Error - " + e.Message);
			}

		}

		/// <summary>
		/// Joins the bytes as decimal text separated by GlobalClass.sepChar; for example, {1, 64,
		/// 3} gives "1", sep, "64", sep, "3". An empty array gives "", and any exception leaves the
		/// text built so far.
		/// </summary>
		String ByteArrayToString(Byte[] br)
		{
			String s="";

			try
			{
				for (int i = 0; i < br.Length; i++)
				{
					if (i > 0)
					{
						s += GlobalClass.sepChar;
					}
					s += br[i].ToString();
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("ByteArrayToString - Error:" + e.Message);
			}

			return s;
		}

		/// <summary>
		/// Stores the active call address, clears the TT33 station and broadcasts an ACTI message
		/// to entries. Passing -1, -1 is how the other methods signal that no call is active. The
		/// broadcast excludes entry 0, so entries with a real id all receive it.
		/// </summary>
		public void STRSetActiveAddr(Int64 addr1, Int64 addr2)
		{			
			GlobalClass.strActiveCallAddr1 = addr1;
			GlobalClass.strActiveCallAddr2 = addr2;
			GlobalClass.strTT33Station = -1;

			SendToAllEntries("ACTI " + addr1.ToString() + GlobalClass.sepChar + addr2.ToString(), 0);
		}

		/// <summary>
		/// The two-argument overload resets strTT33Station to -1, so the station must be assigned
		/// after that call, not before.
		/// </summary>
		public void STRSetActiveAddr(Int64 addr1, Int64 addr2, Int64 tt33Station)
		{
			STRSetActiveAddr(addr1, addr2);

			GlobalClass.strTT33Station = tt33Station;
		}

		/// <summary>
		/// Returns true only when the entry has a positive cIndex and SendStream did not throw. A
		/// cIndex of 0, meaning no row or not connected, returns false without sending.
		/// </summary>
		public Boolean SendToEntry(Int32 entryId, String sendData)
		{
			Boolean success = false;

			Int64 cIndex = GetCIndex(entryId);

			if (cIndex > 0)
			{
				try
				{
					HandleClient client = (HandleClient)clientsList[cIndex];

					client.SendStream(sendData);
					success = true;
				}
				catch (Exception e)
				{
					GlobalClass.DebugData("SendToEntry Error - " + e.Message);
				}
			}

			return success;
		}

		/// <summary>
		/// Sends to a client whose clientsList key is already known, without a database lookup. A
		/// failed cast or send is logged and returns false.
		/// </summary>
		Boolean SendToEntry_Index(Int64 cIndex, String sendData)
		{
			Boolean success = false;

			try
			{
				HandleClient client = (HandleClient)clientsList[cIndex];

				client.SendStream(sendData);
				success = true;
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("SendToEntry_Index Error - " + e.Message);
			}

			return success;
		}

		/// <summary>
		/// Looks up the entry's connection index. It returns 0 when no row matches or the query
		/// fails, which callers treat as not connected.
		/// </summary>
		public Int64 GetCIndex(Int32 entryId)
		{
			Int64 cIndex = 0;

			DatabaseConnection dc = new DatabaseConnection();
			SqlConnection cn = dc.cn;
			
			try
			{
				SqlCommand cmd = new SqlCommand("Select cIndex From Entries Where entryId = " + entryId.ToString(), cn);
				SqlDataReader dr = cmd.ExecuteReader();

				if (dr.Read())
				{
					cIndex = dr.GetInt64(0);
				}

				dr.Close();
				dr.Dispose();
				cmd.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("GetCIndex Error - " + e.Message);
			}
			finally
			{
				cn.Dispose();
			}

			return cIndex;
		}

		/// <summary>
		/// Sends only to clients that are logged in, are not editor connections and do not have
		/// entryId exceptEntryId. Any exception, including one from a single client, ends the loop
		/// silently, so later clients are skipped.
		/// </summary>
		public void SendToAllEntries(String sendData, Int32 exceptEntryId)
		{
			try
			{
				foreach (DictionaryEntry de in clientsList)
				{
					HandleClient client = (HandleClient)de.Value;

					if (client.loggedIn && !client.editorConn && client.entryId != exceptEntryId)
					{
						client.SendStream(sendData);
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Only the entry that started the current call can cancel it; requests from other entries
		/// are ignored.
		/// </summary>
		public void STRCancelCall(Int32 entryId)
		{
			if (GlobalClass.strCallEntry == entryId)
			{
				STRCancelCall();
			}
		}

		/// <summary>
		/// Cancels only when the station matches the one recorded for the current TT33 call; the
		/// value is -1 when no TT33 call is active.
		/// </summary>
		void STRCancelTT33Call(Int64 station)
		{
			if (GlobalClass.strTT33Station == station) 
			{
				STRCancelCall(); // Will broadcast back to entries
			}		
		}

		/// <summary>
		/// Unconditionally sends the 3-byte cancel packet and then clears the active address for
		/// every entry. strCallEntry is left unchanged.
		/// </summary>
		public void STRCancelCall()
		{
			try
			{
				Byte[] b = new Byte[3];

				b[1] = 79;

				STRSendPacket(b);				

				STRSetActiveAddr(-1, -1);
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRCancelCall Error - " + e.Message);
			}
		}

		/// <summary>
		/// Ignored unless the requesting entry owns the current call; otherwise it sends a 5-byte
		/// packet carrying the two addresses.
		/// </summary>
		public void STRCallNext(Int64 addr1, Int64 addr2, Int32 entryId)
		{
			if (GlobalClass.strCallEntry == entryId)
			{
				try
				{
					Byte[] b = new Byte[5];

					b[1] = 66;
					b[2] = Convert.ToByte(addr1);
					b[3] = Convert.ToByte(addr2);

					STRSendPacket(b);
				}
				catch (Exception e)
				{
					GlobalClass.DebugData("STRCallNext Error - " + e.Message);
				}
			}
		}

		/// <summary>
		/// Byte 4 carries the LED state as 1 or 0. The database copy is updated only after the
		/// packet is sent, so an out-of-range address that throws during conversion leaves the
		/// stored state unchanged.
		/// </summary>
		public void STRSetButton1LED(Int64 addr1, Int64 addr2, Boolean ledOn)
		{
			try
			{
				Byte[] b = new Byte[6];

				b[1] = 69;
				b[2] = Convert.ToByte(addr1);
				b[3] = Convert.ToByte(addr2);

				if (ledOn == true)
				{
					b[4] = 1;
				}
				else
				{
					b[4] = 0;
				}


				STRSendPacket(b);

				SetLedStateInDB(addr1, addr2, ledOn);
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRSetButton1LED Error - " + e.Message);
			}
		}

		public void SetLedStateInDB(Int64 addr1, Int64 addr2, Boolean ledOn)
		{
			try
			{
				// Addresses are stored as upper-case hex text, so 26 is matched as "1A". ledOn is
				// written as "True" or "False".
				String strAddr1 = addr1.ToString("X");
				String strAddr2 = addr2.ToString("X");

				GlobalClass.SQLExecute ("Update STRDevices Set ledOn = '" + ledOn.ToString() + "' Where strAddr1 = '" + strAddr1 + "' And strAddr2 = '" + strAddr2 + "'");
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("SetLedStateInDB Error - " + e.Message);
			}
		}

		void STRPanelCall(Int64 tt33Station, Int64 panelButton)
		{
			STRPanelCallT(tt33Station, panelButton);
		}

		/// <summary>
		/// Does nothing without the dongle. Otherwise it maps a panel's station and button to a
		/// resident and resident button through STRPanelButtons. Only the first matching row is
		/// used, and no match means no call.
		/// </summary>
		void STRPanelCallT(Int64 tt33Station, Int64 panelButton)
		{
			if (AE5DongleExists() == false)
			{
				GlobalClass.DebugData("Calls from a push button panel with a TTE33-2 cannot be placed unless an PelviRio v5 dongle is connected to this PC.");

				return;
			}

			DatabaseConnection dc = new DatabaseConnection();
			SqlConnection cn = dc.cn;
			
			try
			{
				SqlCommand cmd = new SqlCommand("Select resId, button From STRPanelButtons Where strStation = " + tt33Station.ToString() + " And strButton = " + panelButton.ToString(), cn);
				SqlDataReader dr = cmd.ExecuteReader();

				if (dr.Read())
				{
					Int64 resId = Convert.ToInt64(dr["resId"]);
					Int32 button = Convert.ToInt32(dr["button"]);

					STRTT33Call(tt33Station, resId, button);
				}
				
				dr.Close();
				dr.Dispose();
				cmd.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRPanelCall Error - " + e.Message);
			}
			finally
			{
				cn.Dispose();
			}

		}

		/// <summary>
		/// Calls every STRDevices unit registered to the resident and button from a TT33 station.
		/// The total is counted first so that the last device's packet can be marked final. Each
		/// packet goes out with entryId 0, which leaves strCallEntry at 0 while strTT33Station is
		/// set. STRCallRequest relies on that combination to route door releases.
		/// </summary>
		void STRTT33Call(Int64 tt33Station, Int64 resId, Int32 resButton)
		{
			Int32 resDevCnt = 0;
			Int64 resDevCnt_Query = 0;

			Int32 entryId = GetEntryID_TT33(tt33Station);

			DatabaseConnection dc = new DatabaseConnection();
			SqlConnection cn = dc.cn;
			
			try
			{
				SqlCommand cmd = new SqlCommand("Select Count(resId) From STRDevices Where resId = " + resId.ToString() + " And button = " + resButton.ToString(), cn);
				SqlDataReader dr = cmd.ExecuteReader();

				if (dr.Read())
				{
					// The count is read as a 32-bit value and widened to match resDevCnt.
					resDevCnt_Query = dr.GetInt32(0);
				}

				dr.Close();

				if (resDevCnt_Query > 0)
				{
					cmd = new SqlCommand("Select strAddr1, strAddr2 From STRDevices Where resId = " + resId.ToString() + " And button = " + resButton.ToString(), cn);
					dr = cmd.ExecuteReader();

					while (dr.Read())
					{
						resDevCnt++;

						String strAddr1 = dr.GetString(0);
						String strAddr2 = dr.GetString(1);
						Int64 strAddr1_Int = Convert.ToInt32(strAddr1, dongleMemAdd1);
						Int64 strAddr2_Int = Convert.ToInt32(strAddr2, dongleMemAdd1);

						// With three devices the flags go true, pause, true, pause, false. Only
						// the final packet is sent without the 200 ms pause after it.
						if (resDevCnt == resDevCnt_Query)
						{
							STRTT33Call(tt33Station, strAddr1_Int, strAddr2_Int, false, 0);
						}
						else
						{
							STRTT33Call(tt33Station, strAddr1_Int, strAddr2_Int, true, 0);

							Thread.Sleep(200); // Can't send packets too fast for the TT33
						}

						// An entry client linked to the device's stored hex address is told which
						// entry the TT33 call belongs to.
						Int64 cIndex = STREntryWithAddress(strAddr1, strAddr2);
						if (cIndex > 0)
						{
							SendToEntry_Index(cIndex, "CALT " + entryId.ToString());
						}

					}

					dr.Close();
				}

				dr.Dispose();
				cmd.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRTT33Call Error - " + e.Message);
			}
			finally
			{
				cn.Dispose();
			}

			// These steps run even if the device query failed, so the last resident and station
			// are recorded and the call is logged regardless.
			lastResId = resId;
			lastStrTT33Station = tt33Station;

			CheckForCommToAM(resId, entryId);

			DBLog(resId, "STR TT33 Call", "Button " + resButton.ToString(), entryId);
		}

		/// <summary>
		/// Matches Entries.tt33Station against station + 1, so station 0 on the bus finds a stored
		/// value of 1. Only connected rows, with cIndex above 0, qualify. No match or any error
		/// returns 0.
		/// </summary>
		Int64 GetEntryIndex_TT33(Int64 station)
		{
			Int64 cIndex = 0;

			DatabaseConnection dc = new DatabaseConnection();
			SqlConnection cn = dc.cn;
			
			try
			{
				SqlCommand cmd = new SqlCommand("Select cIndex From Entries Where tt33Station = " + (station + 1).ToString() + " And cIndex > 0", cn);
				SqlDataReader dr = cmd.ExecuteReader();

				if (dr.Read())
				{
					cIndex = dr.GetInt64(0);
				}

				dr.Close();
				dr.Dispose();
				cmd.Dispose();
			}
			catch
			{ }
			finally
			{
				cn.Dispose();
			}

			return cIndex;
		}

		/// <summary>
		/// Dispatches one bus event by callType and returns how many entry clients were notified.
		/// As the inline comments show, a value with 128 added is the release or inactive form of
		/// the base event.
		/// </summary>
		Int32 STRCallRequest(Int64 addr1, Int64 addr2, Int64 callType, String pending, Boolean skipDM)
		{
			Int32 inputsCalled = 0;

			try
			{
				// circle button short press
				if (callType == 1)
				{
					// A short press of the circle button only matters in program mode, where it
					// starts the circle-button timer.
					if (strInProgramMode)
					{
						STRSetCircleButtonTimer(addr1, addr2);
					}
				}

				// circle button
				else if (callType == 128 + 1 || // call
					callType == 128 + 5 || // MD call #1
					callType == 128 + 6 || // MD call #2
					callType == 128 + 7 || // MD call #3
					callType == 128 + 8)   // MD call #4
				{
					Boolean disableCall = false;

					// A fresh plain call (129) first asks STRDisableCircleButtonTimer, and a true
					// result suppresses the call. Pending retries skip this check.
					if (callType == 128 + 1 && pending == "")
					{
						disableCall = STRDisableCircleButtonTimer(addr1, addr2);
					}

					if (disableCall == false)
					{
						inputsCalled = STRCallButton(addr1, addr2, callType, pending);
					}
				}

				// door release button
				else if (callType == 4)
				{
					CheckToActivateDoorMonitor(addr1, addr2);
				}

				// door release button release
				else if (callType == 128 + 4)
				{
					STRDisableDoorMonTimer(addr1, addr2);

					// Releasing the door button matters only while the address has an active call.
					// A TT33 call with no owning entry is released through the station; otherwise
					// the owning entry is sent DOOR.
					if (STRHasAnActiveCall(addr1, addr2) == true)
					{
						if (GlobalClass.strTT33Station >= 0 && GlobalClass.strCallEntry == 0)
						{
							STRTT33DoorRelease(GlobalClass.strTT33Station, addr1, addr2);
						}
						else
						{
							SendToEntry(GlobalClass.strCallEntry, "DOOR");
						}
					}
				}

				// input 1 or 2 active
				else if ((callType == 3 || callType == 2))
				{
					String strAddr1 = addr1.ToString("X");
					String strAddr2 = addr2.ToString("X");

					String deviceType = GetSTRDeviceType(strAddr1, strAddr2);

					// ECI-333 inputs are shifted by 2, so 3 becomes 5 and 2 becomes 4, which
					// selects the ECI normally-closed flags below.
					if (deviceType == "E") // Convert ECI-333 inputs to E call type
					{
						callType += 2;
					}

					if (deviceType == "X" && strInProgramMode && eciProgramming)
					{
						// Turn off relay of ECI-333s being programmed
						STRSetECI333Relay(addr1, addr2, 0);
						STRECI333DeviceReceived(addr1, addr2);
					}					
					else
					{
						if (pending == "")
						{
							// An odd callType writes the s1 column and an even one writes s2, so 3
							// and 5 map to s1State and 2 and 4 map to s2State. The state is only
							// written on a first delivery, not on a pending retry.
							String sql = "Update STRDevices Set s" + (callType % 2 == 1 ? "1" : "2") + "State = 'C' Where strAddr1 = '" + strAddr1 + "' And strAddr2 = '" + strAddr2 + "'";

							GlobalClass.SQLExecute(sql);
						}


						Boolean normallyClosed = false;

						if (callType == 3)
						{
							normallyClosed = s1NormallyClosed;
						}
						else if (callType == 2)
						{
							normallyClosed = s2NormallyClosed;
						}
						else if (callType == 5)
						{
							normallyClosed = s1ECINormallyClosed;
						}
						else if (callType == 4)
						{
							normallyClosed = s2ECINormallyClosed;
						}


						// A normally-closed contact reverses the meaning. For example, callType 3
						// with s1NormallyClosed set is handled as 131 with active false.
						if (normallyClosed == true)
						{
							inputsCalled = STRInputCall(addr1, addr2, callType + 128, false, pending, false, skipDM, deviceType);
						}
						else
						{								
							inputsCalled = STRInputCall(addr1, addr2, callType, true, pending, false, skipDM, deviceType);
						}
					}

				}

				// input 1 or 2 inactive
				else if ((callType == 128 + 3 || callType == 128 + 2))
				{
					// This mirrors the active branch for the inactive event codes, writing 'O' as
					// the stored state.
					String strAddr1 = addr1.ToString("X");
					String strAddr2 = addr2.ToString("X");

					String deviceType = GetSTRDeviceType(strAddr1, strAddr2);

					if (deviceType == "E") // Convert ECI-333 inputs to E call type
					{
						callType += 2;
					}

					if (pending == "")
					{
						String sql = "Update STRDevices Set s" + (callType % 2 == 1 ? "1" : "2") + "State = 'O' Where strAddr1 = '" + strAddr1 + "' And strAddr2 = '" + strAddr2 + "'";
						GlobalClass.SQLExecute(sql);
					}

					Boolean normallyClosed = false;

					// For example, 131 with s1NormallyClosed set becomes callType 3 with active
					// true. 131 and 133 are odd and so set s1State, while 130 and 132 set s2State.
					if (callType == 128 + 3)
					{
						normallyClosed = s1NormallyClosed;
					}
					else if (callType == 128 + 2)
					{
						normallyClosed = s2NormallyClosed;
					}
					else if (callType == 128 + 5)
					{
						normallyClosed = s1ECINormallyClosed;
					}
					else if (callType == 128 + 4)
					{
						normallyClosed = s2ECINormallyClosed;
					}


					if (normallyClosed == true)
					{
						inputsCalled = STRInputCall(addr1, addr2, callType - 128, true, pending, false, skipDM, deviceType);
					}
					else
					{
						inputsCalled = STRInputCall(addr1, addr2, callType, false, pending, false, skipDM, deviceType);
					}

				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRCallRequest - Error:" + e.Message);
			}

			return inputsCalled;
		}

		/// <summary>
		/// Handles one input change and returns the number of connected entries that were sent the
		/// INPU or INPP message. An active ECI-333 input turns its relay off at the end unless the
		/// settings drove the relay, and this also applies after an exception or when the input is
		/// disallowed or disabled.
		/// </summary>
		Int32 STRInputCall(Int64 addr1, Int64 addr2, Int64 callType, Boolean active, String pending, Boolean noDelay, Boolean skipDM, String deviceType)
		{		
			Int32 entriesCalled = 0;
			Boolean turnOffECI333 = false;

			if (deviceType == "E" && active == true)
			{
				turnOffECI333 = true;
			}

			try
			{
				if (STRInputNotAllowed(addr1, addr2, callType) == false)
				{
					STRInput i = STRInputSettings(callType);

					if (i.disable == false)
					{
						// With skipDM false, a door-monitor contact acts only on activation and
						// does nothing on release. With skipDM true it falls through and is
						// handled like any other contact.
						if (i.contactType == "D" && skipDM == false) // Door Monitor
						{
							if (active == true)
							{
								DoorMonitorCall(addr1, addr2, callType);
							}
						}
						else if (active == true || i.contactType != "M")
						{
							// A first, non-forced activation with a delay is only scheduled here.
							// The timer is kept in inputCallTimers, and its interval is in
							// milliseconds, so a 5-second delay gives 5000. Nothing else,
							// including logging, runs on this pass.
							if (active == true && i.delaySeconds > 0 && pending == "" && noDelay == false)
							{
								STRInputCallTimer callTimer;
								callTimer = new STRInputCallTimer(addr1, addr2, callType, deviceType);

								inputCallTimers.Add(callTimer);
								callTimer.Elapsed += new ElapsedEventHandler(InputCallTimer_Tick);
								callTimer.Interval = i.delaySeconds * 1000;
								callTimer.Enabled = true;
							}
							else
							{
								// For a latched contact with a delay, the reset is dropped and
								// returns 0 when CheckForInputCallTimer reports true for the
								// active code (callType - 128).
								if (active == false && i.contactType == "L" && i.delaySeconds > 0 && pending == "")
								{
									if (CheckForInputCallTimer(addr1, addr2, callType - 128) == true)
									{
										return 0;
									}
								}

								if (i.displayAtEntries != "")
								{
									// displayAtEntries is a comma-separated list of entry ids. A
									// non-numeric item throws, which the catch logs, and the rest
									// of the method is skipped.
									String[] entries = i.displayAtEntries.Split(new char[] {','});
									String msg;
									Int64 iCall = 0;
									String msg2 = "";
									if (pending == "")
									{
										msg = "INPU ";
									}
									else
									{
										msg = "INPP ";
									}

									for (int x = 0; x < entries.Length; x++)
									{
										Int32 entryId = Convert.ToInt32(entries[x]);

										Int64 cIndex = GetCIndex(entryId);
										if (cIndex > 0)
										{
											if (active == true)
											{
												// The call is saved at most once, when the first
												// connected entry is found, and that id is shared by
												// all messages. Inactive events use -1 instead of a
												// saved id.
												if (iCall == 0)
												{
													iCall = STRSaveInputCall(addr1, addr2, callType);
												}
											}
											else
											{
												iCall = -1;
											}

											if (msg2 == "")
											{
												msg2 = msg + iCall.ToString() + GlobalClass.sepChar + addr1.ToString() + GlobalClass.sepChar + addr2.ToString() + GlobalClass.sepChar + callType.ToString() + GlobalClass.sepChar + active.ToString() + GlobalClass.sepChar + pending;											
											}

											SendToEntry_Index(cIndex, msg2);
											entriesCalled++;
										}
									}

									// When no listed entry was connected on a first delivery, an
									// activation is queued as pending, with the flag false only
									// for latched contacts. A latched reset instead removes the
									// queued activation.
									if (entriesCalled == 0 && pending == "")
									{
										if (active == true)
										{
											if (i.contactType == "L")
											{
												STRAddToPendingCalls(addr1, addr2, callType, false, skipDM);
											}
											else
											{
												STRAddToPendingCalls(addr1, addr2, callType, true, skipDM);
											}
										}
										else
										{
											if (i.contactType == "L")
											{
												STRRemovePendingCall(addr1, addr2, callType - 128);
											}
										}
									}
								}
								else
								{
									if (active == true)
									{
										STRSaveInputCall(addr1, addr2, callType);
									}
								}


								// Logging, resident notifications and relay control happen only on
								// first delivery, so pending retries do not repeat them.
								if (pending == "")
								{
									if (i.logEvent == "Y")
									{
										if (active == true)
										{
											DBLog(0, "STR Input Call", callType.ToString());
										}
										else if (active == false && i.contactType == "L")
										{
											DBLog(0, "STR Input Reset", callType.ToString());
										}
									}



									if (active == true)
									{
										Int64 resId = 0;
										// The resident is looked up only when some notification
										// needs it; otherwise resId stays 0.
										if (i.sendToPagers == true || i.sendToEmails == true || i.sendToCS == true || i.notifyFamily == true)
										{
												resId = STRGetResidentID(addr1, addr2);
										}


										if (i.sendToPagers == true)
										{
											STRSendPage(callType, i.capcode, resId, i.descr, i.pagerWaitSec, "");
										}
										if (i.sendToEmails == true)
										{
											STRSendEmail(callType, i.email, resId, i.descr, false, i.emailWaitSec, "");
										}
										if (i.sendToCS == true)
										{
											// The central-station wait time comes from
											// csDaysTimesWaitSec or csWaitSec depending on
											// csDaysTimes.
											if (i.csDaysTimes == true)
											{
												STRSendCS(callType, resId, i.csDaysTimesWaitSec);
											}
											else
											{
												STRSendCS(callType, resId, i.csWaitSec);
											}
										}
										if (i.notifyFamily == true)
										{
											STRSendEmail(callType, "", resId, i.descr, true, 0, "");
										}
									}
									else if (i.contactType == "L")
									{
										Int64 resId = 0;
										if (i.emailReset == true || i.pagerReset == true)
										{
											resId = STRGetResidentID(addr1, addr2);
										}


										if (i.sendToPagers == true)
										{
											if (STRCheckForPagerTimer(addr1, addr2, callType - 128, false) == false)
											{
												if (i.pagerReset == true)
												{
													String msg = "*CALL RESET* " + i.descr;
													STRSendPage(callType - 128, i.capcode, resId, msg, 0, "");
												}
											}
										}
										if (i.sendToEmails == true)
										{
											if (STRCheckForEmailTimer(addr1, addr2, callType - 128, false) == false)
											{
												if (i.emailReset == true)
												{
													String msg = "*CALL RESET* " + i.descr;
													STRSendEmail(callType - 128, i.email, resId, msg, false, 0, "");
												}
											}
										}
										if (i.sendToCS == true)
										{
											STRCheckForCSTimer(addr1, addr2, callType - 128);
										}
									}

									// For ECI-333 devices, activation sets the relay value from
									// the input settings and can start a timer whose interval is
									// eci333ActiveLengthSec in milliseconds. Release sets the
									// relay to 0.
									if (deviceType == "E")
									{									
										STRCheckForECI333Timer(addr1, addr2, callType);
										
										if (active == true)
										{
											STRSetECI333Relay(addr1, addr2, i.eci333Relay);

											if (i.eci333ActiveLength == true)
											{
												STRECI333RelayTimer ECI333RelayTimer = new STRECI333RelayTimer(addr1, addr2, callType);

												eci333RelayTimers.Add(ECI333RelayTimer);
												ECI333RelayTimer.Elapsed += new ElapsedEventHandler(ECI333RelayTimer_Tick);
												ECI333RelayTimer.Interval = i.eci333ActiveLengthSec * 1000;
												ECI333RelayTimer.Enabled = true;
											}

											turnOffECI333 = false;
										}
										else
										{
											STRSetECI333Relay(addr1, addr2, 0);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRInputCall - Error:" + e.Message);
			}

			if (turnOffECI333 == true)
			{
				STRSetECI333Relay(addr1, addr2, 0);
			}

			return entriesCalled;
		}

		/// <summary>
		/// Maps the circle-button codes 129, 133, 134, 135 and 136 to button numbers "0" through
		/// "4". It then notifies the entries whose call-down is enabled for that button and returns
		/// how many were sent the message.
		/// </summary>
		Int32 STRCallButton(Int64 addr1, Int64 addr2, Int64 callType, String pending)
		{
			Int32 entriesCalled = 0;
			
			try
			{
				String button = "";

				if (callType == 128 + 1)
				{
					button = "0";
				}
				else if (callType == 128 + 5)
				{
					button = "1";
				}
				else if (callType == 128 + 6)
				{
					button = "2";
				}
				else if (callType == 128 + 7)
				{
					button = "3";
				}
				else if (callType == 128 + 8)
				{
					button = "4";
				}

				// Check if a door monitor code is being entered for one or more residents.
				Int64 resId;
				String code;
				// Buttons 1 to 4 on a first press are first treated as digits of a door-monitor
				// code when the monitor is on for this device. In that case no call is placed.
				if (button != "0" && pending == "" && IsDoorMonitorOn(addr1, addr2, out resId, out code) == true)
				{
					CheckDoorMonitorCode(resId, code, button, addr1, addr2);

					return 0;
				}
								

				// No new call starts while the address already has an active call or its input is
				// disallowed.
				if (STRHasAnActiveCall(addr1, addr2) == false && STRInputNotAllowed(addr1, addr2, callType) == false)
				{
					String s = STREntriesWithCallDownEnabled(button);

					if (s != "")
					{
						String[] entries = s.Split(new char[] {GlobalClass.sepChar});
						String msg = "";
					
						if (pending == "")
						{
							msg = "CALD ";
						}
						else
						{
							msg = "CALP ";
						}
						// The count in the message is the number of configured entries, including
						// any not connected with cIndex 0, which the loop below skips.
						msg = msg + addr1.ToString() + GlobalClass.sepChar + addr2.ToString() + GlobalClass.sepChar + callType.ToString() + GlobalClass.sepChar + entries.Length.ToString() + GlobalClass.sepChar + pending;

						for (int x = 0; x < entries.Length; x++)
						{
							Int64 cIndex = Convert.ToInt64(entries[x]);
							if (cIndex > 0)
							{
								SendToEntry_Index(cIndex, msg);
								entriesCalled++;
							}
						}

						// When no configured entry was connected on a first press, the call is
						// queued as pending.
						if (entriesCalled == 0 && pending == "")
						{
							STRAddToPendingCalls(addr1, addr2, callType, true, false); // true - registered client was not connected so revert to inputs instead
						}
					}
					else
					{
						// With no call-down entries configured for the button, the press is
						// handled as an active input with no device type.
						entriesCalled = STRInputCall(addr1, addr2, callType, true, pending, false, false, "");
					}
				}

			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STRCallButton - Error:" + e.Message);
			}

			return entriesCalled;
		
		}

		/// <summary>
		/// Returns the cIndex values of every STR entry with call-down enabled for the button,
		/// joined by sepChar. For example, indexes 4 and 0 give "4", sep, "0". Disconnected entries
		/// are included as 0, and the result is "" when there are none or the query fails.
		/// </summary>
		String STREntriesWithCallDownEnabled(String button)
		{
			String s = "";

			DatabaseConnection dc = new DatabaseConnection();
			SqlConnection cn = dc.cn;
			
			try
			{
				SqlCommand cmd = new SqlCommand("Select cIndex From Entries Where usingSTR = 'True' And strQwikID = 'True' And strQwikIDButton = " + button, cn);
				SqlDataReader dr = cmd.ExecuteReader();

				while (dr.Read())
				{
					Int64 cIndex = dr.GetInt64(0);

					if (s != "")
					{
						s += GlobalClass.sepChar;
					}

					s += cIndex.ToString();
				}


				dr.Close();
				dr.Dispose();
				cmd.Dispose();
			}
			catch (Exception e)
			{
				GlobalClass.DebugData("STREntriesWithCallDownEnabled - Error:" + e.Message);
			}
			finally
			{
				cn.Dispose();
			}

			return s;
		}

		#endregion

	}
}
