/*
 * Compares two text inputs as strings, numbers or date-times and ends with True or False according
 * to the chosen operator. The compare type decides how the values are parsed and ordered into a
 * sign, and the operator turns that sign into the outcome. Unset inputs read as defaults through
 * the getters: empty values, "equal to" and "String".
 */
using System;
using System.Globalization;



namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Compare Values")]
    [DesignerDescription("Compares two values and returns 'True' or 'False'.")]
    [ReturnCodes(new string[] { "True", "False" })]
    [NonBlocking]
    public class Comparator : StepBase
    {
        public override void BeginStep()
        {
            try
            {
                int testResult;
                // String mode uses string.CompareTo, a culture-aware ordering. So "10" against "9"
                // gives a negative result and "less than" is True, while Numeric mode orders them
                // 10 > 9.
                if (CompareType == "String")
                {
                    testResult = Value1.CompareTo(Value2);
                }
                else if (CompareType == "DateTime")
                {
                    // Only this exact pattern parses, e.g. 2008-04-10T06:30:00. A date alone or
                    // one with a trailing zone throws FormatException, and the step ends False.
                    const string Format = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";
                    DateTime time1 = DateTime.ParseExact(Value1, Format, System.Globalization.CultureInfo.InvariantCulture);
                    DateTime time2 = DateTime.ParseExact(Value2, Format, System.Globalization.CultureInfo.InvariantCulture);
                    testResult = time1.CompareTo(time2);
                }
                else
                {
                    // Any compare type other than String or DateTime lands here. double.Parse uses
                    // the current culture, so an empty or non-numeric value throws and leads to
                    // False.
                    testResult = double.Parse(Value1).CompareTo(double.Parse(Value2));                    
                }
                // Stays false for an operator outside the six listed values, so such a step always
                // ends False.
                bool success = false;
                // The switch reads the Operator getter, so when no operator is set "equal to"
                // applies.
                switch (Operator)
                {
                    case "less than":
                        success = (testResult < 0);
                        break;
                    case "greater than":
                        success = (testResult > 0);
                        break;
                    case "equal to":
                        success = (testResult == 0);
                        break;
                    case "not equal to":
                        success = (testResult != 0);
                        break;
                    case "less than or equal to":
                        success = (testResult <= 0);
                        break;
                    case "greater than or equal to":
                        success = (testResult >= 0);
                        break;
                }
                this.EndStep(success ? "True" : "False");
                return;
            }
            catch (Exception e)
            {
                // Parse failures land here. The step reports the type and both inputs, then ends
                // False, the same outcome as a comparison that does not hold.
                RaiseErrorNotification(string.Format("Error whilst comparing. {0} {1} {2}. {3}", CompareType, Value1, Value2, e.Message));
                this.EndStep("False");
            }
        }

        // Null until set. The getter turns that into an empty string before it is compared or
        // parsed.
        private string _Value1 = null;
        [DesignerDisplayName("First Value")]
        [DesignerDescription("The first value to compare. If a DateTime, it should be in 'sortable date/time pattern' format, E.g. 2008-04-10T06:30:00.")]
        public string Value1
        {
            protected get
            {
                if (_Value1 != null)
                    return _Value1;
                else
                    return "";
            }
            set { _Value1 = value; }
        }

        private string _Value2 = null;
        [DesignerDisplayName("Second Value")]
        [DesignerDescription("The second value to compare. If a DateTime, it should be in 'sortable date/time pattern' format, E.g. 2008-04-10T06:30:00.")]
        public string Value2
        {
            protected get
            {
                if (_Value2 != null)
                    return _Value2;
                else
                    return "";
            }
            set { _Value2 = value; }
        }

        private string _Operator = null;
        [LegalValues(new string[] { "less than", "greater than", "equal to", "not equal to", "less than or equal to", "greater than or equal to" })]
        [DesignerDisplayName("Kind of Comparison")]
        [DesignerDescription("The comparison operator.")]
        public string Operator
        {
            protected get
            {
                if (_Operator != null)
                    return _Operator;
                else
                    return "equal to";
            }
            set { _Operator = value; }
        }

        // Unset means "String", which selects the first branch in BeginStep.
        private string _CompareType = null;
        [LegalValues(new string[] { "String", "Numeric", "DateTime" })]
        [DesignerDisplayName("Compare string, number or datetime")]
        [DesignerDescription("The type of comparison.")]
        public string CompareType
        {
            protected get
            {
                if (_CompareType != null)
                    return _CompareType;
                else
                    return "String";
            }
            set { _CompareType = value; }
        }
    }
}
