/*
 * Two call-control steps, ToggleHold and ToggleMute, send a hold or mute request for the current
 * call and finish when the reply arrives. Each BeginStep first traces the setting, makes a fresh
 * token and starts a timer. It then registers an error handler and a reply handler, and only after
 * that builds and sends the request, so a reply that arrives right after the send already finds
 * its handler. The token travels in \TK and lets the error handler ignore errors that belong to
 * other requests. A reply whose RS value is 0 gives Next, and any other integer gives Fail.
 */
using Fenrorel.Mdn.SDConnection;
using System;
using System.Linq;


namespace Fenrorel.StepLibrary
{
    [ReturnCodes("Next", "Fail")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Toggle Hold")]
    [DesignerDescription("Requests for a call to be put on hold so that an agent can peform some other activity before returning to the call")]
    [ConsumesMessages]
    public class ToggleHold : StepBase
    {
        /// <summary>
        /// Stored as a bool. OnOff reads it back as the normalised text "On" or "Off".
        /// </summary>
        bool _onOff = false;

        [DesignerDisplayName("On/Off")]
        [DesignerDescription("On - the call will be put on hold. Off - the call will be retrieved from hold")]
        public string OnOff { 
            private get { return _onOff ? "On" : "Off"; } 
            // The comparison ignores case, so "ON" or "On" turns hold on. Any other text,
            // including "yes" or "1", turns it off.
            set { _onOff = (value.ToLower() == "on"); } 
        }

        [DesignerDisplayName("Bit Flag")]
        [DesignerDescription("Allow combinations of bits to set multiple connections")]
        [Optional]
        public string BitFlag { private get; set; }        

        public override void BeginStep()
        {
            StepTrace(string.Format("On/Off: {0}", OnOff));
            // Format "N" gives 32 hex digits without dashes. A new token per run stops errors for
            // an earlier request from matching this one.
            string msgToken = Guid.NewGuid().ToString("N");

            StartTimer(10);

            // Only errors carrying this run's token end the step; errors with any other token are
            // ignored here.
            MessageHandler["CG_AG_ER"] = (SoftdialMessage message) =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(message, msgToken))
                {
                    StepTrace(message.Message);
                    EndStep("Fail");
                }
            };

            MessageHandler["CG_AG_HA"] = (SoftdialMessage msg) =>
            {
                StepTrace("Recieved CG:AG:HA");

                int result;
                // When GetParam returns false, no outcome is chosen and the step is not ended by
                // this message.
                if(msg.GetParam("RS", out result))
                {
                    if (result == 0)
                    {
                        EndStep("Next");
                    }
                    else
                    {
                        EndStep("Fail");
                    }
                }               
            };

            try
            {
                SoftdialMessageBuilder builder = new SoftdialMessageBuilder("CG:AG:RH");
                builder.Add("\\AN", this.Identity);
                builder.Add("\\CN", this.CampaignName);
                builder.Add("\\TD", this.TenantDescriptor);
                // The bool itself is sent: true asks for the call to go on hold, and false asks
                // for it to be retrieved.
                builder.Add("\\ON", _onOff);
                builder.Add("\\TK", msgToken);

                // \WH is added only when BitFlag is non-empty, so an unset flag sends no field at
                // all.
                if(!string.IsNullOrEmpty(BitFlag))
                    builder.Add("\\WH", BitFlag);
                
                SendMessage(builder);
            }
            catch (Exception ex)
            {
                // A send failure is reported, but the step is not ended here.
                RaiseErrorNotification(string.Format("Exception on send RH: {0}", ex.Message));
            }
        }

    }

    [ReturnCodes("Next", "Fail")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Toggle Mute")]
    [DesignerDescription("Requests for a call to be muted so that the agent cannot be heard by the customer, or unmuted.")]
    [ConsumesMessages]
    public class ToggleMute : StepBase
    {
        bool _onOff = false;

        [DesignerDisplayName("On/Off")]
        [DesignerDescription("On - the call will be muted. Off - the call will be unmuted")]
        public string OnOff { 
            private get { return _onOff ? "On" : "Off"; } 
            set { _onOff = (value.ToLower() == "on"); } 
        }

        /// <summary>
        /// Follows the same flow as ToggleHold, but uses the mute request CG:AG:RM and its CG_AG_MK
        /// reply, and has no BitFlag field.
        /// </summary>
        public override void BeginStep()
        {
            StepTrace(string.Format("On/Off: {0}", OnOff));
            string msgToken = Guid.NewGuid().ToString("N");

            StartTimer(10);

            MessageHandler["CG_AG_ER"] = (SoftdialMessage message) =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(message, msgToken))
                {
                    StepTrace(message.Message);
                    EndStep("Fail");
                }
            };

            MessageHandler["CG_AG_MK"] = (SoftdialMessage msg) =>
            {
                StepTrace("Recieved CG:AG:MK");

                int result;
                // As in ToggleHold, a reply without a readable RS does not end the step. Otherwise
                // 0 gives Next and any other integer gives Fail.
                if (msg.GetParam("RS", out result))
                {
                    if (result == 0)
                    {
                        EndStep("Next");
                    }
                    else
                    {
                        EndStep("Fail");
                    }
                }
            };

            try
            {
                SoftdialMessageBuilder builder = new SoftdialMessageBuilder("CG:AG:RM");
                builder.Add("\\AN", this.Identity);
                builder.Add("\\CN", this.CampaignName);
                builder.Add("\\TD", this.TenantDescriptor);
                // True asks for the call to be muted and false asks for it to be unmuted.
                builder.Add("\\ON", _onOff);
                builder.Add("\\TK", msgToken);

                SendMessage(builder);
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(string.Format("Exception on send RM: {0}", ex.Message));
            }
        }      
    }
}
