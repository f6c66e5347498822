/*
 * Asks the server to move the current session into the queue named by GroupAddress. It ends Next
 * when a move reply echoes this run's tag, or Fail on a matching error or a send exception. A
 * fresh tag per run, captured by both handlers, ties replies to this request.
 */
using System;
using System.Text;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[DesignerPaletteCategory("Call Transfer and Conferencing")]
	[DesignerDisplayName("ReQueue")]
    [DesignerDescription("moves this media session in to a queue to be processed by agents in that queue.")]
    [ReturnCodes(new string[] { "Next", "Fail" })]
    [ConsumesMessages]
    public class ReQueue : StepBase
    {
		public override void BeginStep()
		{
            // 32 hex digits without hyphens. It is sent as TK and compared with the TK echoed in
            // the move reply.
            string messageTag = Guid.NewGuid().ToString("N");

            // Error message requeue request
            // bind handler for courier message
            MessageHandler["CG_AG_ER"] = message =>
            {
                // verify this message is requested by this step
                if (LibraryUtility.MatchesErrorMessageToken(message, messageTag))
                {
                    StepTrace(message.Message);
                    EndStep("Fail");
                }
            };

            // Successful message requeue request
            // bind handler for courier message
            MessageHandler["CG_AG_MV"] = message =>
            {
                string echoedMessageTag = message.GetString("TK");
                if (echoedMessageTag == messageTag)
                {
                    EndStep("Next");
                }
            };

            try
            {
                // Uses the backing field, so an unset group address is sent as an empty GA value.
                string Message = string.Format("CG:AG:RQ\\TD{0}\\CN{1}\\AN{2}\\GA{3}\\TK{4}",
                   this.TenantDescriptor, this.CampaignName, this.Identity, _GroupAddress, messageTag);

                // Call data goes out as DT only when Send Call Data was set to true and there is
                // call data. Media data is added as MD whenever present, after DT.
                if (_SendCallData && !String.IsNullOrEmpty(CallData))
                {
                    Message += "\\DT" + this.CallData;
                }

                if (!String.IsNullOrEmpty(this.MediaData))
                {
                    Message += "\\MD" + this.MediaData;
                }

                SendMessage(Message);
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(string.Format("Exception thrown in Requeue: {0}", ex.Message));
                EndStep("Fail");
            }
		}


        private string _GroupAddress = null;
        [DesignerDisplayName("Group Address")]
        [DesignerDescription("The queue to queue the call to. This must be a valid queue in the same campaign as the agent is making the request from.")]
        public string GroupAddress
        {
            protected get
            {
                if (_GroupAddress != null)
                    return _GroupAddress;
                else
                    return "";
            }
            set { _GroupAddress = value; }
        }

        [Optional]
        [DesignerDisplayName("Send Call Data")]
        [DesignerDescription("Send Call Data with RQ message to the dialer. This parameter specifies whether to add the DT parameter to the RQ message or not. True - add. False - do not add")]
        public string SendCallData
        {
            protected get { return _SendCallData.ToString(); }
            // Case-insensitive match with "true"; any other text, such as "yes", leaves it false.
            // The getter hands back "True" or "False".
            set { _SendCallData = value.ToLowerInvariant() == Boolean.TrueString.ToLowerInvariant(); }
        }
        private bool _SendCallData = false;
    }
}
