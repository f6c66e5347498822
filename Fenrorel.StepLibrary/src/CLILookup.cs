/*
 * Asks the server for the campaign record whose caller number matches CLINumber, and ends with
 * Next or Fail when the reply, an error or the local timer arrives. DataLookupBase supplies the
 * reply handling and the per-run token, so base.BeginStep must run before the message is built.
 */
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[DesignerPaletteCategory("Database")]
	[DesignerDisplayName("CLI Record Lookup")]
    [DesignerDescription("Request to look up a customer record within the campaign table by Caller Line Identification.")]
	[ReturnCodes(new string[]
	{
		"Next",
        "Fail"
	})]
    [ConsumesMessages]
    public class CLILookup : DataLookupBase
    {
        public override void BeginStep()
        {
            // As in the field lookup, the timer runs 10 seconds longer than the timeout the server
            // is told. A timeout that is not a number ends the step with Fail.
            int TIMEOUT;
            if (!int.TryParse(LookupTimeout, out TIMEOUT))
            {
                RaiseErrorNotification(string.Format("Lookup Timeout is not a number: {0}", LookupTimeout));
                EndStep("Fail");
                return;
            }
            this.StartTimer(TIMEOUT + 10);

            // Creates MsgToken and installs the handlers that end the step. The message below
            // sends that token in its TK field, so this call has to come first.
            base.BeginStep();

            try
            {
                string Message;

                // XT carries the timeout text exactly as given, "5" by default. TK carries the
                // token that the error handler matches against.
                Message = string.Format("CG:AG:DL\\TD{0}\\CN{1}\\AN{2}\\TN{3}\\XT{4}\\TK{5}",
                    this.TenantDescriptor, this.CampaignName, this.Identity,
                    this.CLINumber, this.LookupTimeout, this.MsgToken);

                SendMessage(Message);
            }
            catch (System.Exception ex)
            {
                RaiseErrorNotification(string.Format("Exception formatting CLI data lookup message: {0}", ex.Message));
                EndStep("Fail");
            }
        }	

        // Runs when the timer started in BeginStep elapses before any reply arrives. With the
        // default timeout that is after 5 + 10 = 15 seconds.
        public override void TimerExpired()
        {
            this.EndStep("Fail");
        }

        [DesignerDisplayName("CLI Number")]
        [DesignerDescription("The number of the caller to look for in the campaign table.")]
        public string CLINumber { private get; set; }

        // Null until set. The getter then supplies "5", so an unset timeout still parses.
        private string _LookupTimeout = null;
        [Optional]
        [DesignerDisplayName("Lookup Timeout")]
        [DesignerDescription("The number of seconds to run the query for before timing out. Defaults to 5 seconds")]
        public string LookupTimeout
        {
            protected get
            {
                if (_LookupTimeout != null)
                    return _LookupTimeout;
                else
                    return "5";
            }
            set { _LookupTimeout = value; }
        }
    }
}
