// Stand-in for Chilkat's MailMan and Email (outside code that can't be had here), with only the
// members the hub's SendEmailT calls. Mail is handed on to System.Net.Mail.SmtpClient.
// UnlockComponent is Chilkat's licence check: it answers false, unless a test's own call to
// UnlockForTests unlocks the replacement.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace Chilkat
{
    public class MailMan
    {
        private static bool unlocked;

        public string SmtpHost { get; set; }
        public int SmtpPort { get; set; } = 25;
        public bool SmtpSsl { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }

        /// <summary>For tests only.</summary>
        public static void UnlockForTests(bool state = true)
        {
            unlocked = state;
        }

        /// <summary>
        /// Unlike Chilkat, which checks the code passed in, this stub ignores it and returns only
        /// the flag UnlockForTests set.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            return unlocked;
        }

        public bool SendEmail(Email email)
        {
            if (!unlocked) { return false; }
            try
            {
                using (SmtpClient client = new SmtpClient(SmtpHost, SmtpPort))
                using (MailMessage message = new MailMessage())
                {
                    client.EnableSsl = SmtpSsl;
                    if (!string.IsNullOrEmpty(SmtpUsername))
                    {
                        client.Credentials = new NetworkCredential(SmtpUsername, SmtpPassword);
                    }
                    message.From = new MailAddress(email.From);
                    message.Subject = email.Subject ?? "";
                    message.Body = email.Body ?? "";
                    email.To.ForEach(message.To.Add);
                    email.Bcc.ForEach(message.Bcc.Add);
                    client.Send(message);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes nothing in this stub, unlike Chilkat; each SendEmail disposes its own SmtpClient.
        /// </summary>
        public bool CloseSmtpConnection()
        {
            return true;
        }
    }

    public class Email
    {
        internal readonly List<MailAddress> To = new List<MailAddress>();
        internal readonly List<MailAddress> Bcc = new List<MailAddress>();

        public string Subject { get; set; }
        public string Body { get; set; }
        public string From { get; set; }

        public bool AddTo(string friendlyName, string emailAddress)
        {
            To.Add(new MailAddress(emailAddress, friendlyName));
            return true;
        }

        public bool AddBcc(string friendlyName, string emailAddress)
        {
            Bcc.Add(new MailAddress(emailAddress, friendlyName));
            return true;
        }
    }
}
