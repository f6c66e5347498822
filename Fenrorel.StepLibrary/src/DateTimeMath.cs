using System;
using Fenrorel.Mdn;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> DateTimeMath.<br/>
    ///	<b>Date Created:</b> 07/07/2008.<br/>
    ///	<b>Purpose:</b> Performs addition and subtraction on date times.<br/>
    ///	<b>Procedure:</b> 
    ///	1. Check what Date type criteria is in.
    ///	2. Perform function
    ///	3. Return result
    ///	4. If type string then convert back to string using criteria format
    ///	<b>Exceptions:</b> 
    /// "Error parsing date time value."
	/// "Error in DateTimeMath Step."
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [StepAttribute(), ReturnCodesAttribute(new String[] { "OK", "Error" }), DesignerPaletteCategory("Date Time"), DesignerDisplayName("Date Time Math"), DesignerDescriptionAttribute("Performs addition and subtraction on date times."), NonBlockingAttribute]
    public class DateTimeMath : StepBase
    {
        private string _DateTimeValue;
        private string _Years;
        private string _Months;
        private string _Days;
        private string _Hours;
        private string _Minutes;
        private string _Seconds;

        public DateTimeMath()
        {
            _DateTimeValue = string.Empty;
            _Years = string.Empty;
            _Months = string.Empty;
            _Days = string.Empty;
            _Hours = string.Empty;
            _Minutes = string.Empty;
            _Seconds = string.Empty;
        }

        ///	<attribute>
        ///	<term>Date Time Value</term>
        ///	<description>Accepts the sortable date time pattern as well as this pattern with an +/-hh:mm UTC offset.</description>
        ///	</attribute>
        [DesignerDescription("Accepts the sortable date time pattern as well as this pattern with an +/-hh:mm UTC offset.")]
        public string DateTimeValue
        {
            private get { return (_DateTimeValue); }
            set { _DateTimeValue = value; }
        }

        ///	<attribute>
        ///	<term>Years</term>
        ///	<description>Years as an integer value</description>
        ///	</attribute>
        [Optional, DesignerDescription("Years as an integer value")]
        public string Years
        {
            private get { return (_Years); }
            set { _Years = value; }
        }

        ///	<attribute>
        ///	<term>Months</term>
        ///	<description></description>
        ///	</attribute>
        [Optional]
        public string Months
        {
            private get { return (_Months); }
            set { _Months = value; }
        }

        ///	<attribute>
        ///	<term>Days</term>
        ///	<description></description>
        ///	</attribute>
        [Optional]
        public string Days
        {
            private get { return (_Days); }
            set { _Days = value; }
        }

        ///	<attribute>
        ///	<term>Hours</term>
        ///	<description></description>
        ///	</attribute>
        [Optional]
        public string Hours
        {
            private get { return (_Hours); }
            set { _Hours = value; }
        }

        ///	<attribute>
        ///	<term>Minutes</term>
        ///	<description></description>
        ///	</attribute>
        [Optional]
        public string Minutes
        {
            private get { return (_Minutes); }
            set { _Minutes = value; }
        }

        ///	<attribute>
        ///	<term>Seconds</term>
        ///	<description></description>
        ///	</attribute>
        [Optional]
        public string Seconds
        {
            private get { return (_Seconds); }
            set { _Seconds = value; }
        }


        ///	<attribute>
        ///	<term>Result</term>
        ///	<description>The result of the calculation. If the calculation failed, the Result will equal the DateTimeValue.</description>
        ///	</attribute>
        [DesignerDisplayName("Result")]
        [DesignerDescription("The result of the calculation. If the calculation failed, the Result will equal the DateTimeValue.")]
        public string Result
        {
            get { return _Result; }
            private set { _Result = value; }
        }

        ///	<attribute>
        ///	<term>Format</term>
        ///	<description>Format of the input date time. Empty string - use default format</description>
        ///	</attribute>
        [Optional]
        [DesignerDisplayName("Format")]
        [DesignerDescription("Format of the input date time. Empty string - use default format")]
        public string Format
        {
            private get { return _Format; }
            set { _Format = value; }
        }

        private string _Result;
        private string _Format;

        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        public override void BeginStep()
        {     
            // Any exception after a successful parse, such as a bad number in Days or Years, lands
            // in the outer catch, which sets Result back to the raw input before ending with
            // Error.
            try
            {
				//set date time to minimum value	                
                DateTime dt = DateTime.MinValue;
				//create new timespan to hold days, months, years, etc.
                System.TimeSpan ts = new System.TimeSpan(0, 0, 0, 0);

                // Parse failures are caught here on their own so the error names the value and
                // format; Result is set to the input, as after any failed calculation.
                try {
                    if (Format == null || Format== "")
                    {
                        // Without a Format the current culture decides how the text is read, so
                        // the same string can parse differently on machines with different
                        // regional settings.
                        dt = DateTime.Parse(_DateTimeValue);
						//parse date time value
                    }
                    else
                    {
                        // A null provider means the current culture is used, so culture-dependent
                        // tokens in Format such as month names follow the machine settings.
                        dt = DateTime.ParseExact(_DateTimeValue, Format, null);
						//parse date time value to format
                    }
                }
                catch (Exception ex)
                {
					//raise error for parse error
                    RaiseErrorNotification(String.Format("Error parsing date time value. DateTimeValue - {0}. Format - {1}. Error Messase - {2}", DateTimeValue, Format, ex.Message));
                    Result = this._DateTimeValue;
                    EndStep("Error");
                    return;
                }

				//add timespan to date time
                if (!String.IsNullOrEmpty(Days))
                {
                    // The period fields are parsed with the invariant culture, so "1.5" always
                    // means one and a half days whatever the machine locale; fractions are allowed
                    // here but not for Years or Months.
                    double d = double.Parse(Days, global::System.Globalization.CultureInfo.InvariantCulture);
                    ts = ts.Add(TimeSpan.FromDays(d));
                }
                if (!String.IsNullOrEmpty(Hours))
                {
                    double h = double.Parse(Hours, global::System.Globalization.CultureInfo.InvariantCulture);
                    ts = ts.Add(TimeSpan.FromHours(h));
                }
                if (!String.IsNullOrEmpty(Minutes))
                {
                    double m = double.Parse(Minutes, global::System.Globalization.CultureInfo.InvariantCulture);
                    ts = ts.Add(TimeSpan.FromMinutes(m));
                }
                if (!String.IsNullOrEmpty(Seconds))
                {
                    double s = double.Parse(Seconds, global::System.Globalization.CultureInfo.InvariantCulture);
                    ts = ts.Add(TimeSpan.FromSeconds(s));
                }
                // Days to seconds are summed into one span and applied before years and months.
                // Changing the order can change the result: for example 2008-01-31 plus 1 month
                // gives 2008-02-29, and adding 1 day to that gives 2008-03-01, while adding the
                // day first gives 2008-02-01 plus 1 month, which is 2008-03-01 in this case but
                // differs near month ends.
                dt = dt.Add(ts);


                // ADD YEARS, MONTH TO TIME
                //if add to date time
                if (!String.IsNullOrEmpty(Years))
                {
                    // Years and Months must be whole numbers; a value such as "1.5" throws here
                    // and the step ends with Error.
                    int y = int.Parse(Years, global::System.Globalization.CultureInfo.InvariantCulture);
                    dt = dt.AddYears(y);
                }

                if (!String.IsNullOrEmpty(Months))
                {
                    int m = int.Parse(Months, global::System.Globalization.CultureInfo.InvariantCulture);
                    // AddMonths clamps to the last day of the target month, so Jan 31 plus 1 month
                    // gives Feb 28 or Feb 29 depending on the year.
                    dt = dt.AddMonths(m);
                }

				//return value of date time
                if (Format == null || Format == "")
				{
					// The output uses the same Format that was used for input, so the result can
					// be fed back into another step that uses the same Format; without a Format it
					// uses the current culture's default pattern rather than the sortable one.
					Result = dt.ToString();
                }
                else
                {
                    Result = dt.ToString(Format);
                }

				//trace step
                StepTrace(String.Format("Result = {0}. DateTimeValue ={1}, Format={2}, y={3}, d={4}, h={5}, m={6}, s={7}", 
                this.Result, _DateTimeValue, Format, Years, Days, Hours, Minutes, Seconds));
                EndStep("OK");
            }
            catch (Exception error)
            {
                //throw error for general exception
                RaiseErrorNotification(String.Format("Error in DateTimeMath Step. DateTimeValue ={0}, Format={1}, y={2}, d={3}, h={4}, m={5}, s={6}, Error-{7}", 
                DateTimeValue, Format, Years, Days, Hours, Minutes, Seconds, error.Message));
                Result = this._DateTimeValue;
                EndStep("Error");
            }
        }

    }
}
