/*
 * Parses two operands as doubles, applies the selected operator and publishes the answer as text
 * through Result with the return code "OK". If either operand fails to parse, Result becomes "0"
 * and the code is "Error". Unset operands read as "0" and an unset operator as "+", so a step with
 * no parameters gives "0" and "OK". The properties only store text; all parsing and arithmetic
 * happen in BeginStep.
 */
namespace Fenrorel.StepLibrary
{
    using System;

    [ReturnCodes("OK", "Error")]
    [DesignerPaletteCategory("Math")]
    [DesignerDisplayName("Math")]
    [DesignerDescription("Performs basic mathmatical functions.")]
    [NonBlocking]
    public class Math : StepBase
    {
        #region ctor

        public Math()
        {
        }

        #endregion

        #region Runtime
        public override void BeginStep()
        {
            double operand1;
            double operand2;
            double result = 0;

            try
            {
                // double.Parse follows the current culture and throws on text such as "abc". The
                // getters never return null, so a missing operand is parsed as 0.
                operand1 = double.Parse(this.Operand1);
                operand2 = double.Parse(this.Operand2);

                // An operator outside the four cases matches nothing, so result keeps its initial
                // 0 and the step still ends with "OK".
                switch (this.Operator)
                {
                    case "*":
                        result = operand1 * operand2;
                        break;
                    case "+":
                        result = operand1 + operand2;
                        break;
                    // Double division does not throw: "1" / "0" gives positive infinity and "0" /
                    // "0" gives NaN, and both end with "OK".
                    case "/":
                        result = operand1 / operand2;
                        break;
                    case "-":
                        result = operand1 - operand2;
                        break;
                }
            }
            catch
            {
                // Result is set even on failure, so a field bound to it reads "0" rather than
                // null.
                result = 0;
                this._Result = result.ToString();
                this.EndStep("Error");
                return;
            }

            // result.ToString uses the current culture, as double.Parse does, so decimal
            // separators match the operand format.
            this._Result = result.ToString();
            this.EndStep("OK");
        }

        #endregion

        #region Parameters

        private string _Operand1;
        /// <summary>
        /// Gets or sets the first numeric operand.  Default = "0".
        /// </summary>
        [DesignerDisplayName("First Number")]
        [DesignerDescription("The first numeric value on which to operate.")]
        public string Operand1
        {
            protected get 
            {
                if(this._Operand1 != null)
                    return this._Operand1;
                else
                    return "0";
            }
            set { this._Operand1 = value; }
        }

        private string _Operand2;
        /// <summary>
        /// Gets or sets the second numeric operand.  Default = "0".
        /// </summary>
        [DesignerDisplayName("Second Number")]
        [DesignerDescription("The second numeric value on which to operate.")]
        public string Operand2
        {
            protected get 
            {
                if(this._Operand2 != null)
                    return this._Operand2;
                else
                    return "0";
            }
            set{ this._Operand2 = value;}
        }

        private string _Operator;
        /// <summary>
        /// Gets or sets the operator to be applied to the operands.  Default = "+".
        /// </summary>
        [LegalValues("*", "+", "-", "/")]
        [DesignerDisplayName("Operator")]
        [DesignerDescription("The mathmatical operation to carry out. Acceptable values are '*', '+', '-' or '/'.")]
        public string Operator
        {
            protected get 
            {
                // Unset reads as "+", which the switch handles like an explicit plus.
                if(this._Operator != null)
                    return this._Operator;
                else
                    return "+";
            }
            set{ this._Operator = value;}
        }

        private string _Result;
        /// <summary>
        /// Gets the calculated result.
        /// </summary>
        [DesignerDisplayName("Result")]
        [DesignerDescription("The result of the calculation.")]
        public string Result
        {
            get { return this._Result;}
        }
        #endregion
    }
}
