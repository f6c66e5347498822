/*
 * Checks the date, time and payment-card steps. These cover current time and day of week against
 * the machine clock, date arithmetic, local-to-UTC conversion, and OLE Automation date
 * conversions. They also cover card number validation and card start and expiry months. Expected
 * values that depend on the clock or the local time zone are computed in the test with DateTime
 * rather than fixed. Sortable supplies the Format parameter used to read and write most date
 * values.
 */
using System;
using System.Globalization;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class DateAndCardTests
    {
        private const string Sortable = "Format=yyyy-MM-ddTHH:mm:ss";

        [Fact]
        public void DatesAndTimes()
        {
            Scripter now = Session.Step<CurrentDateTime>("Format=yyyy-MM-dd");
            Assert.Equal("OK", now.Outcome);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), now.Output("Result"));
            // Assert.Equal with precision 2 rounds both OA dates to two decimal places, so they
            // need only agree to about a hundredth of a day, 14.4 minutes.
            Assert.Equal(DateTime.Now.ToOADate(), double.Parse(now.Output("OleDtResult"), CultureInfo.InvariantCulture), 2);

            // A month after 31 January lands on 29 February, since 2008 is a leap year and the day
            // is held to the month's end.
            Assert.Equal("2008-02-29T10:00:00", Session.Step<DateTimeMath>("DateTimeValue=2008-01-31T10:00:00", "Months=1", Sortable).Output("Result"));

            Scripter utc = Session.Step<ConvertDateTime>("LocalTime=2008-07-01T08:45:00", Sortable);
            Assert.Equal("OK", utc.Outcome);
            // The expected UTC text is worked out from the machine's own time zone.
            Assert.Equal(new DateTime(2008, 7, 1, 8, 45, 0, DateTimeKind.Local).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"), utc.Output("Result"));

            // 39448.5 is noon on 1 January 2008 as an OLE Automation date, checked in both
            // directions.
            Assert.Equal("2008-01-01T12:00", Session.Step<OleTimeToString>("OleTime=39448.5", "Format=yyyy-MM-ddTHH:mm").Output("FormattedTime"));
            Assert.Equal(39448.5, double.Parse(Session.Step<StringToOleTime>("StringTime=2008-01-01T12:00:00").Output("OleTime")));

            Scripter day = Session.Step<Fenrorel.StepLibrary.DayOfWeek>();
            Assert.Equal(DateTime.Now.DayOfWeek.ToString(), day.Output("Day"));
            // IsWeekend is a lower-case true only on Saturday or Sunday.
            Assert.Equal(DateTime.Now.DayOfWeek == System.DayOfWeek.Saturday || DateTime.Now.DayOfWeek == System.DayOfWeek.Sunday ? "true" : "false", day.Output("IsWeekend"));
        }

        [Fact]
        public void DateArithmeticAppliesTheSpanBeforeYearsAndMonths()
        {
            // Days 1.5 and Hours -12 add one day, so 2008-01-31T10:00 becomes 2008-02-01T10:00;
            // one year then gives 2009-02-01, and one month 2009-03-01T10:00.
            Assert.Equal("2009-03-01T10:00:00", Session.Step<DateTimeMath>("DateTimeValue=2008-01-31T10:00:00", "Days=1.5", "Hours=-12", "Years=1", "Months=1", Sortable).Output("Result"));
            // Another format reads and writes the value the same way.
            Assert.Equal("30/01/2008 22:00", Session.Step<DateTimeMath>("DateTimeValue=31/01/2008 10:00", "Format=dd/MM/yyyy HH:mm", "Hours=-12").Output("Result"));
        }

        [Fact]
        public void EmptyOrUnparsableDatesGiveError()
        {
            // A fractional Years value is an error, and Result keeps the input time unchanged.
            Scripter badYears = Session.Step<DateTimeMath>("DateTimeValue=2008-01-31T10:00:00", "Years=1.5", Sortable);
            Assert.Equal("Error", badYears.Outcome);
            Assert.Equal("2008-01-31T10:00:00", badYears.Output("Result"));
            // Input not matching Format, empty values, a format that does not fit the string, a
            // non-numeric OLE time and 1e9 days (far past year 9999) all give Error;
            // OleTimeToString also writes Error to FormattedTime.
            Assert.Equal("Error", Session.Step<DateTimeMath>("DateTimeValue=31.01.2008", Sortable).Outcome);
            Assert.Equal("Error", Session.Step<ConvertDateTime>("LocalTime=").Outcome);
            Assert.Equal("Error", Session.Step<StringToOleTime>("StringTime=").Outcome);
            Assert.Equal("Error", Session.Step<StringToOleTime>("StringTime=2008-01-01", "Format=dd/MM/yyyy").Outcome);
            Assert.Equal("Error", Session.Step<OleTimeToString>("OleTime=").Outcome);
            Scripter badOle = Session.Step<OleTimeToString>("OleTime=soon");
            Assert.Equal("Error", badOle.Outcome);
            Assert.Equal("Error", badOle.Output("FormattedTime"));
            Assert.Equal("Error", Session.Step<OleTimeToString>("OleTime=1e9").Outcome);
        }

        [Fact]
        public void CreditCards()
        {
            // Dashes in the number are ignored; 4111111111111111 satisfies the Luhn checksum,
            // while changing its last digit to 2 breaks it and gives NotValid.
            Scripter visa = Session.Step<ValidateCard>("CardNumber=4111-1111-1111-1111");
            Assert.Equal("Valid", visa.Outcome);
            Assert.Equal("Visa", visa.Output("CardType"));
            Assert.Equal("NotValid", Session.Step<ValidateCard>("CardNumber=4111111111111112").Outcome);

            DateTime today = DateTime.Today;
            // The current month counts as valid both as an expiry month and as a start month.
            Assert.Equal("Valid", Session.Step<CreditCardExpiryDate>("EndYear=" + today.Year, "EndMonth=" + today.Month).Outcome);
            Assert.Equal("Valid", Session.Step<CreditCardStartDate>("StartYear=" + today.Year, "StartMonth=" + today.Month).Outcome);
        }

        /// <summary>
        /// Spaces are ignored as well; the seven-digit 4111-111 gives NotValid with an empty
        /// CardType.
        /// </summary>
        [Theory]
        [InlineData("5500 0000 0000 0004", "Valid", "MasterCard")]
        [InlineData("3782 822463 10005", "Valid", "Amex")]
        [InlineData("6011000000000004", "Valid", "Discover")]
        [InlineData("4111-111", "NotValid", "")]
        public void CardTypesAndLengths(string number, string outcome, string type)
        {
            Scripter session = Session.Step<ValidateCard>("CardNumber=" + number);
            Assert.Equal(outcome, session.Outcome);
            Assert.Equal(type, session.Output("CardType"));
        }

        [Fact]
        public void CardDatesOutsideTheirRange()
        {
            // An expiry month already past and a start month still to come are NotValid, as are
            // unparsable years or months.
            DateTime lastMonth = DateTime.Today.AddMonths(-1);
            DateTime nextMonth = DateTime.Today.AddMonths(1);
            Assert.Equal("NotValid", Session.Step<CreditCardExpiryDate>("EndYear=" + lastMonth.Year, "EndMonth=" + lastMonth.Month).Outcome);
            Assert.Equal("NotValid", Session.Step<CreditCardStartDate>("StartYear=" + nextMonth.Year, "StartMonth=" + nextMonth.Month).Outcome);
            Assert.Equal("NotValid", Session.Step<CreditCardExpiryDate>("EndYear=soon", "EndMonth=1").Outcome);
            Assert.Equal("NotValid", Session.Step<CreditCardStartDate>("StartYear=" + DateTime.Today.Year, "StartMonth=x").Outcome);
        }
    }
}
