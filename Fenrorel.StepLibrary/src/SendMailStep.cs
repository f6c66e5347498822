/*
 * Sends one e-mail over SMTP without blocking the script. BeginStep checks the recipient list,
 * builds the MailMessage with an optional attachment, configures an SmtpClient from the string
 * parameters, starts SendAsync and then the step timer. Any failure before the send starts raises
 * an error notification and ends with "Fail". The SendCompleted handler ends the step, with "Next"
 * on success and "Fail" on error or cancellation. TimerExpired only cancels the send, and
 * TryCompletion, guarded by _syncObj, lets just the first of these two stop the timer and the
 * stopwatch.
 */
namespace Fenrorel.StepLibrary
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Mail;
    using Fenrorel.Mdn.Extensions;

    /// <summary>
    /// SendMail step - sends email
    /// </summary>
    [RunAsync]
    [ReturnCodes("Next", "Fail")]
    [DesignerPaletteCategory("Communications")]
    [DesignerDisplayName("Send Mail")]
    [DesignerDescription("Sends an e-mail using a mail server and an e-mail account.")]
    public class SendMailStep : StepBase
    {
        /// <summary>
        /// Owned by this step; each failure branch and the completion handler dispose it and set it
        /// to null.
        /// </summary>
        private MailMessage _message;
        /// <summary>
        /// Kept so TimerExpired can cancel the pending send and the handler can detach itself.
        /// </summary>
        private SmtpClient _client;
        /// <summary>
        /// Flipped once by TryCompletion to record which of the handler and TimerExpired arrived
        /// first.
        /// </summary>
        private bool completed = false;
        /// <summary>
        /// Seconds parsed from Timeout in BeginStep; used for the timer and quoted in the
        /// cancellation notification.
        /// </summary>
        private int _secondsTimeout;
        private Stopwatch _stopwatch;

        #region ctor

        public SendMailStep()
        {
        }

        #endregion

        #region Runtime

        public override void BeginStep()
        {
            // Only a case-insensitive "true" turns on SSL or HTML; any other text, including
            // empty, means false.
            bool bUseEncryption = 0 == string.Compare("true", UseEncryption, StringComparison.OrdinalIgnoreCase);
            bool bHtmlFormat = 0 == string.Compare("true", this.HtmlMessageFormat, StringComparison.OrdinalIgnoreCase);

            _secondsTimeout = LibraryUtility.ParseTimeoutSeconds(this._timeOut, 100, 10, int.MaxValue);

            // Placeholder {4} is AttachFile and is printed last, after {5} the timeout and {6} the
            // HTML flag.
            this.StepTrace(string.Format("SendMailStep {0}, {1}, {2}, UseEncryption = {3}, Timeout = {5}, Html = {6}, Attachment = {4}", this.From, this.To, this.Subject, bUseEncryption.ToString(), this.AttachFile, _secondsTimeout, bHtmlFormat));

            // MailMessage takes commas between recipients; a semicolon ends the step with "Fail"
            // before any message is built.
            if (this.To.Contains(";"))
            {
                string errorMsg = "Mail adresses should be separated by \",\", character \";\" is not supported";
                this.StepTrace(errorMsg);
                RecordException("Failed to add mail attachment", new FormatException(errorMsg));
                this.EndStep("Fail");
                return;
            }

            try
            {
                // The MailMessage constructor throws on an empty or malformed From or To address,
                // and Attachment throws if the file cannot be opened. Both reach the catch below.
                this._message = new MailMessage(this.From, this.To, this.Subject, this.Body);

                // AttachFile reads as "" when unset, so no attachment is added.
                if (this.AttachFile != "")
                {
                    this._message.Attachments.Add(new Attachment(this.AttachFile));
                }
            }
            catch (Exception ex)
            {
                // _message is still null here if the constructor itself threw.
                if (this._message != null)
                {
                    this._message.Dispose();
                    this._message = null;
                }

                RecordException("Failed to add mail attachment", ex);

                this.EndStep("Fail");
                return;
            }

            try
            {
                this._message.IsBodyHtml = bHtmlFormat;

                // ServerPort reads as "" when unset, so int.Parse throws and the step ends with
                // "Fail".
                this._client = new SmtpClient(this.MailServer, int.Parse(this.ServerPort));
                this._client.UseDefaultCredentials = false;
                // Credentials are always set, even when UserName and Password are empty.
                this._client.Credentials = new NetworkCredential(this.UserName, this.Password);
                this._client.EnableSsl = bUseEncryption;
                // The handler is attached before SendAsync starts, so a send that completes
                // quickly is still reported.
                this._client.SendCompleted += this.Mail_SendCompletedEventHandler;

                _stopwatch = new Stopwatch();
                _stopwatch.Start();

                this._client.SendAsync(this._message, this._client);
            }
            catch (Exception ex)
            {
                // _stopwatch is null if the exception came before it was created, for example from
                // the port parse.
                if (_stopwatch != null)
                {
                    _stopwatch.Stop();
                }

                // No null check is needed: the first try either left _message set or returned.
                this._message.Dispose();
                this._message = null;

                RecordException("Failed to send email", ex);

                this.EndStep("Fail");
                return;
            }

            // If the send finished before this line, the handler has already claimed completion,
            // so the later TimerExpired finds TryCompletion false and does nothing.
            StartTimer(_secondsTimeout);
        }

        /// <summary>
        /// Joins the description and the exception message as "description - message". When there
        /// is an inner exception, it appends a space and that exception's message, then raises the
        /// result as an error notification.
        /// </summary>
        private void RecordException(string description, Exception ex)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("{0} - {1}", description, ex.Message);
            if (ex.InnerException != null)
            {
                sb.Append(" ");
                sb.Append(ex.InnerException.Message);
            }

            RaiseErrorNotification(sb.ToString());
        }

        /// <summary>
        /// Runs when the send succeeds, fails or is cancelled. It always ends the step, but it
        /// stops the timer and stopwatch only if TimerExpired has not claimed completion first.
        /// </summary>
        private void Mail_SendCompletedEventHandler(object sender, AsyncCompletedEventArgs e)
        {
            if (TryCompletion())
            {
                this.StopTimer();
                _stopwatch.Stop();
            }

            _client.SendCompleted -= this.Mail_SendCompletedEventHandler;

            if (this._message != null)
            {
                this._message.Dispose();
                this._message = null;
            }

            // SendAsyncCancel is called only from TimerExpired, so Cancelled here means the
            // timeout elapsed.
            if (e.Cancelled)
            {
                RaiseErrorNotification(string.Format("Failed to send email - cancelled due to timeout after {0} seconds.", _secondsTimeout));
                this.EndStep("Fail");
            }
            else if (e.Error != null)
            {
                RecordException("Failed to send email", e.Error);
                this.EndStep("Fail");
            }
            else
            {
                var timespan = _stopwatch.Elapsed;
                this.StepTrace(string.Format("sent in {0:0.00} seconds", timespan.TotalSeconds));

                this.EndStep("Next");
            }
        }

        /// <summary>
        /// Claims completion so a late handler does not stop the timer again, then cancels the
        /// send. The handler ends the step once the cancellation is reported; this method does not.
        /// </summary>
        public override void TimerExpired()
        {
            if (TryCompletion())
            {
                try
                {
                    // A failure to cancel is only traced.
                    this._client.SendAsyncCancel();
                }
                catch (Exception ex)
                {
                    StepTrace(string.Format("Error timing out send email - {0}", ex.Message));
                }

                _stopwatch.Stop();
            }
        }

        /// <summary>
        /// Returns true to exactly one caller, the first of the handler and TimerExpired. The lock
        /// keeps the check and the set from interleaving between them.
        /// </summary>
        bool TryCompletion()
        {
            lock (this._syncObj)
            {
                if (!this.completed)
                {
                    this.completed = true;
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region Parameters

        private string _To;
        [DesignerDisplayName("To")]
        [DesignerDescription("The address of the recipient of the e-mail message.")]
        public string To
        {
            // Never null, so the Contains check in BeginStep cannot throw. An unset To reads as
            // "", which the MailMessage constructor rejects.
            protected get
            {
                if (this._To != null)
                    return this._To;
                else
                    return "";
            }
            set { this._To = value; }
        }

        private string _From;
        [DesignerDisplayName("From")]
        [DesignerDescription("The e-mail address of the sender.")]
        public string From
        {
            protected get
            {
                if (this._From != null)
                    return this._From;
                else
                    return "";
            }
            set
            {
                this._From = value;
            }
        }

        private string _Subject;
        [DesignerDisplayName("Subject")]
        [DesignerDescription("The subject line for this e-mail message")]
        public string Subject
        {
            protected get
            {
                if (this._Subject != null)
                    return this._Subject;
                else
                    return "";
            }
            set
            {
                this._Subject = value;
            }
        }

        private string _Body;
        [DesignerDisplayName("Message")]
        [DesignerDescription("The e-mail message.")]
        public string Body
        {
            protected get
            {
                if (this._Body != null)
                    return this._Body;
                else
                    return "";
            }
            set
            {
                this._Body = value;
            }
        }

        private string _AttachFile;
        [DesignerDisplayName("Attachment Filename")]
        [DesignerDescription("The filename of an attachment to include in the mail message.")]
        [Optional]
        public string AttachFile
        {
            protected get
            {
                if (this._AttachFile != null)
                    return this._AttachFile;
                else
                    return "";
            }
            set
            {
                this._AttachFile = value;
            }
        }
        
        private string _UserName;
        [Optional]
        [DesignerDisplayName("Username")]
        [DesignerDescription("The name of the user account on the mail server.")]
        public string UserName
        {
            // An unset user name and password give a NetworkCredential with empty strings rather
            // than null.
            protected get
            {
                if (this._UserName != null)
                    return this._UserName;
                else
                    return "";
            }
            set { this._UserName = value; }
        }

        private string _Password;
        [Optional]
        [DesignerDisplayName("Password")]
        [DesignerDescription("The password for the user account.")]
        public string Password
        {
            protected get
            {
                if (this._Password != null)
                    return this._Password;
                else
                    return "";
            }
            set { this._Password = value; }
        }

        private string _MailServer;
        [DesignerDisplayName("Mail Server Address")]
        [DesignerDescription("The name or IP address of the mail server used for SMTP transactions.")]
        public string MailServer
        {
            protected get
            {
                if (this._MailServer != null)
                    return this._MailServer;
                else
                    return "";
            }
            set
            {
                this._MailServer = value;
            }
        }

        private string _ServerPort;
        [DesignerDisplayName("Server Port")]
        [DesignerDescription("The port number on mail server. The default value is 25.")]
        public string ServerPort
        {
            protected get
            {
                if (this._ServerPort != null)
                    return this._ServerPort;
                else
                    return "";
            }
            set
            {
                this._ServerPort = value;
            }
        }

        private string _useEncryption;
        [Optional]
        [DesignerDisplayName("Use Encryption")]
        [DesignerDescription("Specify True to enable SSL encryption for sending message.  By default, Use Encryption is False.")]
        public string UseEncryption
        {
            get
            {
                if (this._useEncryption != null)
                    return this._useEncryption;
                else
                    return "";
            }
            set { this._useEncryption = value; }
        }

        private string _htmlFormat;
        [Optional]
        [DesignerDisplayName("HTML Message Format")]
        [DesignerDescription("Specify True if the message is formatted in HTML, otherwise use False for plain text. By default, this is False.")]
        public string HtmlMessageFormat
        {
            get
            {
                if (this._htmlFormat != null)
                    return this._htmlFormat;
                else
                    return "";
            }
            set { this._htmlFormat = value; }
        }

        /// <summary>
        /// Default timeout text; overwritten by the write-only Timeout property.
        /// </summary>
        private string _timeOut = "100";
        /// <summary>
        /// Lock object for TryCompletion.
        /// </summary>
        private object _syncObj = new object();

        [Optional]
        [DesignerDescription("The number of seconds to allow for the send mail operation to complete before cancelling the operation. Default = 100.")]
        public string Timeout
        {
            set { this._timeOut = value; }
        }

        #endregion
    }
}
