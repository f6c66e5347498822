/*
 * Parses ValidLength as a whole number and ends with Equal, Less or Greater according to how it
 * stands against the input's character count.
 */
using System;



namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("Compare String Length")]
    [DesignerDescription("Tests the length of the string against a number and gives an outcome of Less, Greater or Equal.")]
    [ReturnCodes(new string[] { "Less", "Greater", "Equal" })]
    [NonBlocking]
    public class CompareStringLength : StepBase
    {
        public override void BeginStep()
        {
            try
            {
                // Equal when both counts match, e.g. ValidLength "3" and input "abc".
                if (int.Parse(ValidLength) == InputString.Length)
                {
                    this.EndStep("Equal");
                    return;
                }

                // Less means the input is shorter than the valid length. For example, "5" against
                // "abc" gives 5 > 3 and so Less.
                if (int.Parse(ValidLength) > InputString.Length)
                {
                    this.EndStep("Less");
                    return;
                }


            }
            catch (Exception e)
            {
                // An unset or non-numeric ValidLength throws at int.Parse. After the notification,
                // control falls through to Greater, the same outcome as a longer input.
                RaiseErrorNotification(string.Format("Exception comparing strings: {0}", e.Message));
            }
            // Reached both when the input is longer than ValidLength and after an exception.
            this.EndStep("Greater");
        }

        private string _InputString = null;
        [DesignerDisplayName("Input String")]
        [DesignerDescription("The string that is evaluated to check the length.")]
        public string InputString
        {
            protected get
            {
                if (_InputString != null)
                    return _InputString;
                else
                    return "";
            }
            set { _InputString = value; }
        }

        private string _ValidLength = null;
        [DesignerDisplayName("Valid Length")]
        [DesignerDescription("The length that is used to check against the input string.")]
        public string ValidLength
        {
            protected get
            {
                if (_ValidLength != null)
                    return _ValidLength;
                else
                    return "";
            }
            set { _ValidLength = value; }
        }
    }
}
