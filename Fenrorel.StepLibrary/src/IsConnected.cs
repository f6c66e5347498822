/*
 * Asks the inherited IsConnected() whether the call is still connected and ends at once with "Yes"
 * or "No", so scripts can branch on the call state without waiting.
 */
namespace Fenrorel.StepLibrary
{
    [ReturnCodes("Yes", "No")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Is Connected")]
    [DesignerDescription("Checks whether the call is still connected to the called party / caller.")]
    [NonBlocking]
    public class IsConnected : StepBase
    {
        public override void BeginStep()
        {
            if (this.IsConnected())
            {
                this.EndStep("Yes");
            }
            else
            {
                this.EndStep("No");
            }
        }

    }
}
