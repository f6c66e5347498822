namespace Fenrorel.StepLibrary
{
    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Start Script")]
    [DesignerDescription("Indicates the start of a script.\r\nThere can only be one start step and it cannot be deleted.")]
    [NonBlocking]
    public class StartScript : StepBase
    {
        /// <summary>
        /// Runtime method invoked by TelemarketerScripter to execute this step.
        /// </summary>
        public override void BeginStep()
        {
            // Does nothing else; it only gives the script a single entry point that moves on to
            // Next.
            this.EndStep("Next");
        }
    }
}
