/*
 * Takes one value off the front of a delimited string per run, so a script can loop by feeding
 * Remaining Values back into Values until the End Loop outcome. BeginStep finds the first ordinal
 * match of Delimiter, writes the text before it to NextValue and the text after it to
 * RemainingValues, and then picks the outcome. For "10,20,30" split on ",", the runs give "10",
 * "20" and "30" with Next, and the fourth run gives End Loop.
 */
using Fenrorel.Mdn.SDConnection;
using System;
using System.Linq;

namespace Fenrorel.StepLibrary
{
    [ReturnCodes(OutcomeNext, OutcomeEndLoop)]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Loop Over Values")]
    [DesignerDescription("Use to loop over a delimited string, e.g. \"10, 20, 30\".\r\n" +
                         "It extracts the first value from the string and stores the remaining string.\r\n" +
                         "If outcome = " + OutcomeNext + ", then use Next Value output." +
                         "If outcome = " + OutcomeEndLoop + ", then there are no more values." +
                         "Note: Trailing delimiters are ignored.")]
    [NonBlocking]
    public class LoopOverValues : StepBase
    {
        public const string OutcomeNext = "Next";
        public const string OutcomeEndLoop = "End Loop";

        public override void BeginStep()
        {           
            // Null or empty Values ends the loop without touching NextValue or RemainingValues, so
            // both keep what the last run wrote.
            if (string.IsNullOrEmpty(Values))
            {
                EndStep(OutcomeEndLoop);
                return;
            }

            try
            {
                // An empty delimiter is turned into an exception so that the catch below reports
                // it and ends the loop. A null Delimiter makes IndexOf throw and also lands there.
                if (this.Delimiter == string.Empty)
                {
                    throw new ArgumentException("Delimiter must not be empty");
                }
                // Ordinal matching compares exact characters with no culture rules, and nothing is
                // trimmed, so "10, 20" split on "," gives "10" and then " 20".
                var delimiterIndex = this.Values.IndexOf(this.Delimiter, StringComparison.Ordinal);
                if (delimiterIndex < 0)
                {
                    // This is the last value. It goes out with Next, and the null remainder makes
                    // the following run take the End Loop branch at the top.
                    this.NextValue = this.Values;
                    this.RemainingValues = null;
                    this.EndStep(LoopOverValues.OutcomeNext);
                }               
                else if (delimiterIndex == 0)
                {
                    // A leading delimiter yields an empty value: ",5" split on "," gives "" with
                    // the remainder "5". The loop only ends here when Values is exactly the
                    // delimiter.
                    if (this.Values.Length > this.Delimiter.Length)
                    {
                        this.NextValue = string.Empty;
                        this.RemainingValues = this.Values.Substring(this.Delimiter.Length);
                        this.EndStep(LoopOverValues.OutcomeNext);
                    }
                    else
                    {
                        this.NextValue = string.Empty;
                        this.RemainingValues = string.Empty;
                        this.EndStep(LoopOverValues.OutcomeEndLoop);
                    }
                }
                else
                {
                    this.NextValue = this.Values.Substring(0, delimiterIndex);
                    var startPosition = delimiterIndex + this.Delimiter.Length;
                    // A delimiter at the very end leaves an empty remainder: "30," gives "30" and
                    // "". The next run then ends the loop, which is how trailing delimiters are
                    // ignored.
                    if (startPosition < this.Values.Length)
                    {
                        this.RemainingValues = this.Values.Substring(startPosition);
                    }
                    else
                    {
                        this.RemainingValues = string.Empty;
                    }

                    this.EndStep(LoopOverValues.OutcomeNext);
                }
            }
            catch(Exception ex)
            {
                this.RaiseErrorNotification(string.Format("Loop Split exception: {0}", ex.Message));
                this.EndStep(LoopOverValues.OutcomeEndLoop);
            }
 
        }

        [DesignerDisplayName("Values")]
        [DesignerDescription("A delimited string of values.")]
        public string Values { private get; set; }

        [DesignerDisplayName("Delimiter")]
        [DesignerDescription("The delimiter that separates the values. E.g. , (comma)")]
        public string Delimiter { private get; set; }

        [DesignerDisplayName("Next Value")]
        [DesignerDescription("The next value in the sequence.")]
        public string NextValue { get; private set; }

        [DesignerDisplayName("Remaining Values")]
        [DesignerDescription("This is remaining string after removing the first from the sequence.\r\n" +
                             "Typically this is set to the same field as the Values input.")]
        public string RemainingValues { get; private set; }
    }
}
