using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// Base for steps that wait for the dialer's acknowledgement: a CG_AG_MV carrying this run's
    /// token ends with "Next"; a timeout or a matching error ends with "Failed".
    /// </summary>
    [Internal]
    public abstract class SendSyncBase : SendBase
    {
        public override void RegisterMessageHandlers()
        {
            base.RegisterMessageHandlers();

            MessageHandler["CG_AG_MV"] = msg =>
            {
                if (msg.GetString("TK") == MsgToken)
                {
                    EndStep("Next");
                }
            };
        }

        public override string GetTimeoutResult()
        {
            return "Failed";
        }

        public override string GetErrorResult()
        {
            return "Failed";
        }
    }
}
