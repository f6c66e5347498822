using System;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> DayOfWeek.<br/>
    ///	<b>Date Created:</b> 07/09/2008.<br/>
    ///	<b>Purpose:</b> Get the current day of week and specifies if it is a weekend<br/>
    ///	<b>Procedure:</b> 
    ///	1. Datetime.Now equal to day of week
    ///	2. Day of week changed to string
    ///	3. If day of week is equal to sunday or saturday,
    ///	the IsWeekend parameter is set to true, else false
    ///	<b>Exceptions:</b> 
    /// "Error getting day of week"
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [StepAttribute(), ReturnCodesAttribute(new String[] { "OK", "Error" }), DesignerPaletteCategory("Date Time"), DesignerDisplayName("Day of Week"), DesignerDescriptionAttribute("Get the current day of week and specifies if it is a weekend")]
    public class DayOfWeek : StepBase
    {
        public DayOfWeek()
        {

        }
		///	<attribute>
        ///	<term>Day</term>
        ///	<description>Day of week</description>
        ///	</attribute>
        [Optional]
        [DesignerDisplayName("Day")]
        [DesignerDescription("Day of week")]       
        public string Day { get; private set; }

        ///	<attribute>
        ///	<term>IsWeekend</term>
        ///	<description>true if weekend, false if working day</description>
        ///	</attribute>
        [Optional]
        [DesignerDisplayName("Is weekend")]
        [DesignerDescription("true if weekend, false if working day")]
        public string IsWeekend { get; private set; }

        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        public override void BeginStep()
        {
            try
            {
                // The day comes from the machine's local clock, so near midnight it can differ
                // from the day in the caller's or the campaign's time zone.
                System.DayOfWeek d = DateTime.Now.DayOfWeek;
                // Day holds the English enum name, such as "Saturday", whatever the culture.
                Day = d.ToString();
                if (d == System.DayOfWeek.Saturday || d == System.DayOfWeek.Sunday)
                {
                    // IsWeekend is a lowercase string, not a bool, so script comparisons must
                    // match "true" or "false" exactly.
                    IsWeekend = "true";
                }
                else
                {
                    IsWeekend = "false";
                }

                StepTrace(String.Format("Day = {0}. IsWeekend= {1}", Day, IsWeekend));
                EndStep("OK");
            }
            catch (Exception)
            {
                RaiseErrorNotification(String.Format("Error getting day of week"));
                EndStep("Error");
            }
        }

    }
}
