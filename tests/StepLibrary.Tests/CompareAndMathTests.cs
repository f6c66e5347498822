/*
 * Drives the Comparator, CompareStringLength, Math, Add1ToNumber and Subtract1FromNumber steps
 * with text parameters, and checks their outcomes, Result outputs and logged errors. In the cases
 * shown, bad input does not throw. Comparisons fall back to False, or Greater for string length,
 * with one error recorded. Arithmetic gives the Error outcome with Result 0.
 */
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class CompareAndMathTests
    {
        /// <summary>
        /// Each row gives compare type, both values, operator text and expected outcome; strings
        /// compare in order, so abc is less than abd, and 3 against 3 satisfies greater than or
        /// equal to.
        /// </summary>
        [Theory]
        [InlineData("Numeric", "10", "9", "greater than", "True")]
        [InlineData("Numeric", "10", "9", "less than", "False")]
        [InlineData("String", "abc", "abd", "less than", "True")]
        [InlineData("String", "abc", "abc", "not equal to", "False")]
        [InlineData("DateTime", "2008-04-10T06:30:00", "2008-04-10T06:30:00", "equal to", "True")]
        [InlineData("DateTime", "2008-04-10T06:30:00", "2008-04-11T06:30:00", "less than or equal to", "True")]
        [InlineData("Numeric", "3", "3", "greater than or equal to", "True")]
        public void Comparing(string type, string value1, string value2, string op, string outcome)
        {
            Assert.Equal(outcome, Session.Step<Comparator>("CompareType=" + type, "Value1=" + value1, "Value2=" + value2, "Operator=" + op).Outcome);
        }

        [Fact]
        public void ComparingWithoutAnOperatorTestsEquality()
        {
            Assert.Equal("True", Session.Step<Comparator>("Value1=a", "Value2=a").Outcome);
            Assert.Equal("False", Session.Step<Comparator>("Value1=a", "Value2=b").Outcome);
        }

        [Fact]
        public void ComparingBadValuesIsFalse()
        {
            // The Z suffix on Value1 makes the step give False and log exactly one error.
            Scripter session = Session.Step<Comparator>("CompareType=DateTime", "Value1=2008-04-10T06:30:00Z", "Value2=2008-04-10T06:30:00", "Operator=not equal to");
            Assert.Equal("False", session.Outcome);
            Assert.Single(session.Errors);
            // Not equal to is used so False cannot come from the comparison itself, since x and 1
            // differ.
            Assert.Equal("False", Session.Step<Comparator>("CompareType=Numeric", "Value1=x", "Value2=1", "Operator=not equal to").Outcome);
        }

        [Fact]
        public void ComparingStringLengths()
        {
            // abc (3) against 5 is Less, abcdef (6) is Greater, and abcde (5) is Equal.
            Assert.Equal("Less", Session.Step<CompareStringLength>("InputString=abc", "ValidLength=5").Outcome);
            Assert.Equal("Greater", Session.Step<CompareStringLength>("InputString=abcdef", "ValidLength=5").Outcome);
            Assert.Equal("Equal", Session.Step<CompareStringLength>("InputString=abcde", "ValidLength=5").Outcome);
            // An unparsable ValidLength still yields Greater, alongside one logged error.
            Scripter bad = Session.Step<CompareStringLength>("InputString=abc", "ValidLength=five");
            Assert.Equal("Greater", bad.Outcome);
            Assert.Single(bad.Errors);
        }

        [Fact]
        public void Arithmetic()
        {
            Assert.Equal("12", Session.Step<Math>("Operand1=10", "Operand2=2", "Operator=+").Output("Result"));
            Assert.Equal("8", Session.Step<Math>("Operand1=10", "Operand2=2", "Operator=-").Output("Result"));
            Assert.Equal("20", Session.Step<Math>("Operand1=10", "Operand2=2", "Operator=*").Output("Result"));
            // Division reports OK, and 10 / 2 gives Result 5.
            Scripter divide = Session.Step<Math>("Operand1=10", "Operand2=2", "Operator=/");
            Assert.Equal("OK", divide.Outcome);
            Assert.Equal("5", divide.Output("Result"));
            Assert.Equal("42", Session.Step<Add1ToNumber>("Number=41").Output("Result"));
            Assert.Equal("40", Session.Step<Subtract1FromNumber>("Number=41").Output("Result"));
        }

        [Fact]
        public void BadNumbersGiveErrorAndZero()
        {
            // Each session has one bad number: text for an operand, a fraction where a whole
            // number is needed, and an empty value.
            foreach (Scripter session in new[]
            {
                Session.Step<Math>("Operand1=ten", "Operand2=2", "Operator=+"),
                Session.Step<Add1ToNumber>("Number=1.5"),
                Session.Step<Subtract1FromNumber>("Number="),
            })
            {
                Assert.Equal("Error", session.Outcome);
                Assert.Equal("0", session.Output("Result"));
            }
        }
    }
}
