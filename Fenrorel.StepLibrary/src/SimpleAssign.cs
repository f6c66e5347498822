/*
 * Does no work at runtime: BeginStep ends at once with "Next". The assignment happens through
 * Value, whose getter and setter are both public, unlike the protected getters of other steps, so
 * it can serve as an input and as an output field.
 */
namespace Fenrorel.StepLibrary
{
    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Set Field")]
    [DesignerDescription("Assigns a value to a field from within the script.")]
    [NonBlocking]
    public class SimpleAssign : StepBase
    {
        #region ctor

        public SimpleAssign()
        {

        }

        #endregion

        #region Runtime

        public override void BeginStep()
        {
            this.EndStep("Next");
        }

        #endregion

        #region Parameters

        private string _Value;
        /// <summary>
        /// Input and Output field that gets a value assigned within the script.
        /// </summary>
        [DesignerDisplayName("Value")]
        [DesignerDescription("Assigns a value to a field from within the script.\r\nSet a value on input and on output assign the value to a field.")]
        public string Value
        {
            get { return this._Value; }
            set { this._Value = value; }
        }

        #endregion
    }
}
