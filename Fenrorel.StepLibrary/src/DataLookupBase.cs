/*
 * Handles the request and reply for lookup steps. Each run starts OutputData from the current call
 * data, creates a fresh token and installs handlers that end the step on the server's error or
 * data reply. The lookup steps send their request only after calling this BeginStep.
 */
namespace Fenrorel.StepLibrary
{
    using Fenrorel.Mdn.SDConnection;

    [Internal]
    [NewCampaignData]
    public class DataLookupBase : StepBase
    {
        public DataLookupBase() : base()
        {
            this.MsgToken = string.Empty;
        }

        public override void BeginStep()
        {
            // Seeded from CallData, so OutputData holds the existing call data until a successful
            // reply replaces it.
            this.OutputData = this.CallData;
            this.MsgToken = System.Guid.NewGuid().ToString("N");
            this.MessageHandler["CG_AG_ER"] =
                message =>
                {
                    if (LibraryUtility.MatchesErrorMessageToken(message, this.MsgToken))
                    {
                        this.StepTrace(message.Message);
                        this.EndStep("Fail");
                    }
                };

            this.MessageHandler["CG_AG_DR"] = message =>
            {
                // Any RS other than "0" ends Fail. On success the DT text becomes both OutputData
                // and the session's CallData.
                if ("0" != message.GetString("RS"))
                {
                    this.EndStep("Fail");
                }
                else
                {
                    this.OutputData = message.GetString("DT");
                    this.CallData = this.OutputData;
                    this.StepTrace("Data of length {0} Recieved", this.OutputData.Length);
                    this.EndStep("Next");
                }
            };
        }

        [Optional]
        public string OutputData { get; private set; }

        protected string MsgToken { get; private set; }
    }
}
