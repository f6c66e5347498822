/*
 * Parses the Number parameter as an integer, adds one and publishes the sum as text through
 * Result, together with a return code. BeginStep does all the work in one call. A parse failure or
 * overflow sets Result to "0" and ends the step with "Error"; otherwise the step ends with "OK".
 * The Number getter turns an unset value into "0", so an unconfigured step gives "1" and "OK".
 */
namespace Fenrorel.StepLibrary
{
    using System;

    [ReturnCodes("Error", "OK")]
    [DesignerPaletteCategory("Math")]
    [DesignerDisplayName("Add 1 to Number")]
    [DesignerDescription("Add 1 to number.")]
    [NonBlocking]
    public class Add1ToNumber : StepBase
    {
        #region ctor

        public Add1ToNumber()
        {
        }

        #endregion

        #region Runtime

        public override void BeginStep()
        {
            int result = 0;

            try
            {
                // int.Parse throws on text such as "1.5" or "abc", which takes the Error branch
                // below.
                var num = int.Parse(this.Number);
                // Checked arithmetic, so "2147483647" overflows and gives "0" with Error.
                result = checked(num + 1);
            }
            catch
            {
                // Result is written even on failure, so a field bound to it reads "0" rather than
                // null.
                result = 0;
                this._Result = result.ToString();
                this.EndStep("Error");
                return;
            }

            this._Result = result.ToString();
            this.EndStep("OK");
        }

        #endregion

        #region Parameters

        private string _Number;

        /// <summary>
        /// Gets or sets the number.  Default = "0".
        /// </summary>
        [DesignerDisplayName("Number")]
        [DesignerDescription("The numeric value on which to operate.")]
        public string Number
        {
            protected get
            {
                if (this._Number != null)
                    return this._Number;
                else
                    return "0";
            }

            set
            {
                this._Number = value;
            }
        }

        private string _Result;

        /// <summary>
        /// Gets the calculated result.
        /// </summary>
        [DesignerDisplayName("Result")]
        [DesignerDescription("The result of the addition.")]
        public string Result
        {
            get
            {
                return this._Result;
            }
        }

        #endregion
    }
}
