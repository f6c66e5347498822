namespace Fenrorel.StepLibrary
{
    using Fenrorel.Mdn.SDConnection;
    using Fenrorel.Mdn.Extensions;

    [ReturnCodes("Next", "Failed")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("End Call Transaction")]
    [DesignerDescription("Ends a call transaction and records the specified outcome.")]
    [ConsumesMessages]
    public class EndCallTransaction : SendSyncBase
    {
        #region Runtime

        private int _AgentOutcome;
        /// <summary>
        /// Agent Outcome Number
        /// </summary>
        [DesignerDisplayName("Agent Outcome Number")]
        [DesignerDescription("The outcome to record, as specified in the Namespace.")]
        public string AgentOutcome
        {
            // A value that could not be parsed was stored as 0, so this returns "0" instead of the
            // original text.
            private get { return this._AgentOutcome.ToString(); }
            set
            {
                if (!int.TryParse(value, out this._AgentOutcome)) { this._AgentOutcome = 0; }
            }
        }

        /// <summary>
        /// Commitment
        /// </summary>
        [Optional]
        public string Commitment { private get; set; }

        /// <summary>
        /// Success Rating
        /// </summary>
        [Optional]
        public string SuccessRating { private get; set; }

        /// <summary>
        /// T1 - used for user defined values a the final tags
        /// </summary>
        [Optional]
        public string T1 { private get; set; }

        /// <summary>
        /// T2 - used for user defined values a the final tags
        /// </summary>
        [Optional]
        public string T2 { private get; set; }

        /// <summary>
        /// T3 - used for user defined values a the final tags
        /// </summary>
        [Optional]
        public string T3 { private get; set; }

        /// <summary>
        /// T4 - used for user defined values a the final tags
        /// </summary>
        [Optional]
        public string T4 { private get; set; }

        /// <summary>
        /// T5 - used for user defined values a the final tags
        /// </summary>
        [Optional]
        public string T5 { private get; set; }

        /// <summary>
        /// T6 - used for user defined values a the final tags
        /// </summary>
        [Optional]
        public string T6 { private get; set; }

        /// <summary>
        /// Updates only campaign fields being modified during script execution, excluding non changed campaign fields.
        /// </summary>
        [DesignerDisplayName("Partial Update")]
        [DesignerDescription("Updates only campaign fields being modified during script execution, excluding non changed campaign fields")]
        [Optional]
        [LegalValues("Yes", "No")]
        public string PartialUpdate { private get; set; }

        /// <summary>
        /// Compose SD message
        /// </summary>
        /// <returns>SD Message, i.e. CG:AG:TC\AO0...</returns>
        public override string GetMessageBody()
        {
            this.StepTrace("Agent Outcome: {0}", this.AgentOutcome);
            // The second argument is passed as the builder's size limit.
            SoftdialMessageBuilder msgBuilder = new SoftdialMessageBuilder("CG:AG:TC", 200000);

            // Only the exact text "Yes" sends just the changed fields; anything else, including
            // empty, sends all call data.
            if (PartialUpdate == "Yes")
            {
                msgBuilder.Add("\\DT", this.UpdatedCallData);
            }
            else
            {
                msgBuilder.Add("\\DT", this.CallData);
            }

            msgBuilder.Add("\\AN", this.Identity);
            msgBuilder.Add("\\AO", this.AgentOutcome);
            msgBuilder.Add("\\TD", this.TenantDescriptor);
            msgBuilder.Add("\\MD", this.MediaData);

            // Commitment is optional; text that is not a number is only traced, and the message is
            // still sent without a CO field.
            if (!StringExtensions.IsNullOrEmpty(this.Commitment))
            {
                double tmp;
                if (double.TryParse(this.Commitment, out tmp))
                {
                    msgBuilder.Add("\\CO", tmp);
                }
                else
                {
                    this.StepTrace("Error parsing CO param");
                }
            }

            // SuccessRating must be an integer; otherwise SR is left out and only a trace line is
            // written.
            if (!StringExtensions.IsNullOrEmpty(this.SuccessRating))
            {
                int tmp;
                if (int.TryParse(this.SuccessRating, out tmp))
                {
                    msgBuilder.Add("\\SR", tmp);
                }
                else
                {
                    this.StepTrace("Error parsing SR param");
                }
            }

            // Unlike SetTags, all six tags are added even when empty or null; how the builder
            // handles those is up to it.
            msgBuilder.Add("\\T1", this.T1);
            msgBuilder.Add("\\T2", this.T2);
            msgBuilder.Add("\\T3", this.T3);
            msgBuilder.Add("\\T4", this.T4);
            msgBuilder.Add("\\T5", this.T5);
            msgBuilder.Add("\\T6", this.T6);

            return msgBuilder.ToString();
        }

        #endregion
    }
}
