/*
 * Ends with Value as the return code when a return value with exactly that text exists, and with
 * "Default" otherwise. The comparison is ordinal and case-sensitive, so "yes" does not match a
 * "Yes" branch. An unset Value reads as "" and gives "Default" unless an empty branch exists.
 */
namespace Fenrorel.StepLibrary
{
    using Fenrorel.StepBase;

    [ReturnCodes("Default")]
    [RuntimeReturnCodes]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Decision Branch")]
    [DesignerDescription("Determines the flow of the script by comparing against a value or field.")]
    [NonBlocking]
    public class SwitchStep : StepBase
    {
        #region Runtime

        public override void BeginStep()
        {
            bool found = this.ReturnValues.Exists(delegate(IReturnValue v) { return v.Value == this.Value; });
            this.EndStep(!found ? "Default" : this.Value);
        }

        #endregion

        #region Parameters

        private string _Value;
        [DesignerDisplayName("Value")]
        [DesignerDescription("The value or field to compare against.")]
        public string Value
        {
            protected get
            {
                if (this._Value != null)
                    return this._Value;
                else
                    return "";
            }
            set { this._Value = value; }
        }
        #endregion
    }
}
