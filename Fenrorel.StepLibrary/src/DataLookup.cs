/*
 * Asks the server for the campaign record whose named field holds a given value, sending field
 * name, numeric flag and value together in one DT field. DataLookupBase supplies the reply and
 * error handling, OutputData and the token. A local timer ends the step with Fail if nothing
 * arrives.
 */
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    [DesignerDescription("Request to look up a customer record within the campaign table by any field. On successfully matching exactly 1 record, the data will be associated with this call session.")]
    [DesignerPaletteCategory("Database")]
    [DesignerDisplayName("Record Lookup")]
    [ReturnCodes(new string[] { "Next", "Fail" })]
    [ConsumesMessages]
    public class DataLookup : DataLookupBase
    {
        public override void BeginStep()
        {
            // The lookup timeout is sent to the server as given. The local timer waits 10 seconds
            // more, for example 5 + 10 = 15 with the default. A value that is not a number ends the
            // step with Fail.
            int TIMEOUT;
            if (!int.TryParse(this.LookupTimeout, out TIMEOUT))
            {
                this.RaiseErrorNotification(string.Format("Lookup Timeout is not a number: {0}", this.LookupTimeout));
                this.EndStep("Fail");
                return;
            }
            TIMEOUT = TIMEOUT + 10;

            this.StartTimer(TIMEOUT);

            // Must come before the message is built, because it creates the MsgToken placed in the
            // TK field and installs the handlers that end the step.
            base.BeginStep();

            try
            {
                string Message;

                // DT joins name, flag and value with "~", keeping only the first letter of the
                // flag. For example, Name1 "Account", IsNumeric1 "Yes" and Value11 "123" give DT
                // "Account~Y~123".
                Message = string.Format("CG:AG:DL\\TD{0}\\CN{1}\\AN{2}\\DT{3}~{4}~{5}\\XT{6}\\TK{7}",
                    this.TenantDescriptor,
                    this.CampaignName,
                    this.Identity,
                    this.Name1,
                    this.IsNumeric1.Substring(0, 1),
                    this.Value11,
                    this.LookupTimeout,
                    this.MsgToken);

                this.SendMessage(Message);
            }
            catch (System.Exception ex)
            {
                // Reached when IsNumeric1 is unset or empty, since Substring(0, 1) needs at least
                // one character. The step then ends Fail.
                this.RaiseErrorNotification(string.Format("Exception formatting data lookup message: {0}", ex.Message));
                this.EndStep("Fail");
            }
        }

        public override void TimerExpired()
        {
            this.EndStep("Fail");
        }

        [DesignerDisplayName("Field 1 Name")]
        [DesignerDescription("The field name in the campaign table.")]
        public string Name1 { private get; set; }

        [DesignerDisplayName("Field 1 Value")]
        [DesignerDescription("The value to look for.")]
        public string Value11 { private get; set; }

        // Null until set. The getter then supplies "5", which is both sent as XT and parsed for
        // the timer.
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

        [LegalValues(new string[] { "Yes", "No" })]
        [DesignerDisplayName("Field 1 Numeric")]
        [DesignerDescription("Whether this field is a numeric field.")]
        public string IsNumeric1 { private get; set; }
    }
}
