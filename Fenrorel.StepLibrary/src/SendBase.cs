using System;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// Base for steps that send one message built by GetMessageBody, with this run's token appended,
    /// and end on a reply, on a matching error or on a fixed 60 second timer.
    /// </summary>
    [Internal]
    public abstract class SendBase : StepBase
    {
        private const int TimeoutSeconds = 60;

        /// <summary>
        /// Set by GetMessageBody when it returns an empty body, to say why nothing was sent.
        /// </summary>
        protected string FailureReason { get; set; }

        /// <summary>
        /// The token sent in this run's message, so replies can be matched to it.
        /// </summary>
        protected string MsgToken { get; private set; }

        public abstract string GetMessageBody();

        public abstract string GetTimeoutResult();

        public abstract string GetErrorResult();

        /// <summary>
        /// An error reply carrying this run's token ends the step with the error result.
        /// </summary>
        public virtual void RegisterMessageHandlers()
        {
            MessageHandler["CG_AG_ER"] = msg =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(msg, MsgToken))
                {
                    StepTrace(msg.Message);
                    EndStep(GetErrorResult());
                }
            };
        }

        public override void BeginStep()
        {
            MsgToken = Guid.NewGuid().ToString("N");
            try
            {
                string body = GetMessageBody();
                // An empty body means the step's input was bad; nothing is sent.
                if (string.IsNullOrEmpty(body))
                {
                    RaiseErrorNotification(FailureReason ?? string.Format("{0}: no message to send", GetType().Name));
                    EndStep(GetErrorResult());
                    return;
                }

                StartTimer(TimeoutSeconds);
                RegisterMessageHandlers();
                SendMessage(string.Format("{0}\\TK{1}", body, MsgToken));
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(string.Format("Exception sending {0} message: {1}", GetType().Name, ex.Message));
                EndStep(GetErrorResult());
            }
        }

        public override void TimerExpired()
        {
            EndStep(GetTimeoutResult());
        }
    }
}
