/*
 * Picks a whole number from 1 to Outcomes at random and ends the step with it as the return code.
 * It falls back to "1" when no return value has that text, for example a drawn "3" when only "1"
 * and "2" exist.
 */
namespace Fenrorel.StepLibrary
{
    using System;
    using Fenrorel.StepBase;

    [ReturnCodes("1")]
    [RuntimeReturnCodes]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Random Branch")]
    [DesignerDescription("Randomly Chooses one of a set number of outcomes.")]
    [NonBlocking]
    public class RandomStep : StepBase
    {
        #region Runtime

        public override void BeginStep()
        {
            Random randomNum = new Random();
            int outcome;
            // Random.Next excludes the upper bound, so Outcomes "3" yields 1, 2 or 3. If Outcomes
            // was never set, _Outcomes is 0 and Next(1, 1) returns 1.
            outcome = randomNum.Next(1, this._Outcomes + 1);
            string outcomeString = Convert.ToString(outcome);
            bool found = this.ReturnValues.Exists(delegate(IReturnValue v) { return v.Value == outcomeString; });
            this.EndStep(!found ? "1" : outcomeString);
        }

        #endregion

        #region Parameters

        private int _Outcomes;

        [DesignerDisplayName("Outcomes")]
        [DesignerDescription("The number of possible branch outcomes.")]
        public string Outcomes
        {
            protected get { return Convert.ToString(this._Outcomes); }

            set
            {
                try
                {
                    this._Outcomes = int.Parse(value);
                    // Out-of-range values throw into the same catch as parse failures, so "0",
                    // "11" and "abc" all store 1.
                    if ((this._Outcomes < 1) || (this._Outcomes > 10))
                    {
                        throw new Exception("Value must be between 1 and 10");
                    }
                }
                catch (Exception e)
                {
                    this.StepTrace("Exception in RandomStep: {0}", e.ToString());
                    this._Outcomes = 1;
                }
            }
        }

        #endregion
    }
}
