/*
 * Does no work of its own and ends at once with "Next". Its effect comes from the [BackStop]
 * attribute on the class, which the designer description says marks the point past which back
 * navigation from a screen step stops.
 */
namespace Fenrorel.StepLibrary
{
    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Back Stop")]
    [DesignerDescription("This step prevents agents from navigating back past this point when using the BackButton Action in a screen step.")]
    [NonBlocking]
    [BackStop]
    public class BackStop : StepBase
    {
        /// <summary>
        /// Construct this instance
        /// </summary>
        public BackStop()
        {

        }

        /// <summary>
        /// Runtime
        /// </summary>
        public override void BeginStep()
        {
            this.EndStep("Next");
        }
    }
}
