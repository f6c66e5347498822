/*
 * Sends one message carrying the identity, the tenant descriptor and whichever of the six tag
 * values T1 to T6 are set, then continues with "Next". Tags left null or empty are left out of the
 * message rather than sent as blanks. Errors while building or sending only raise an error
 * notification, and the step does not wait for a reply.
 */
namespace Fenrorel.StepLibrary
{
    using System;
    using Fenrorel.Mdn.SDConnection;
    using Fenrorel.Mdn.Extensions;

    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Set Tags")]
    [DesignerDescription("Updates tags values during a call, can be sent after MC and before TC message.")]
    [NonBlocking]
    public class SetTags : StepBase
    {
        [Optional]
        public string T1 { private get; set; }

        [Optional]
        public string T2 { private get; set; }

        [Optional]
        public string T3 { private get; set; }

        [Optional]
        public string T4 { private get; set; }

        [Optional]
        public string T5 { private get; set; }

        [Optional]
        public string T6 { private get; set; }

        /// <summary>
        /// Sends the tag values that are set and moves to the next step
        /// </summary>
        public override void BeginStep()
        {
            this.StepTrace(string.Format("Setting tags"));

            try
            {
                SoftdialMessageBuilder message = new SoftdialMessageBuilder("CG:AG:ST");
                message.Add("\\AN", this.Identity);
                message.Add("\\TD", this.TenantDescriptor);

                // Only non-empty tags are added, so a step with only T2 set sends \AN, \TD and
                // \T2.
                if (!StringExtensions.IsNullOrEmpty(T1)) { message.Add("\\T1", T1); }
                if (!StringExtensions.IsNullOrEmpty(T2)) { message.Add("\\T2", T2); }
                if (!StringExtensions.IsNullOrEmpty(T3)) { message.Add("\\T3", T3); }
                if (!StringExtensions.IsNullOrEmpty(T4)) { message.Add("\\T4", T4); }
                if (!StringExtensions.IsNullOrEmpty(T5)) { message.Add("\\T5", T5); }
                if (!StringExtensions.IsNullOrEmpty(T6)) { message.Add("\\T6", T6); }

                this.SendMessage(message);
            }
            catch (Exception ex)
            {
                this.RaiseErrorNotification(string.Format("Exception on send ST: {0}", ex.Message));
            }

            // Runs whether or not the send threw, so the step never fails.
            this.EndStep("Next");
        }
    }
}
