/*
 * Tests the string steps, each in a new Session, with positions counted from 0. Bad input, such as
 * a start past the end or an empty search string, still ends with Next but gives an empty or
 * unchanged output and exactly one error. The find steps report True or False as their outcome
 * rather than Next.
 */
using System.Collections.Generic;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class TextTests
    {
        [Fact]
        public void TextSteps()
        {
            Assert.Equal("6", Session.Step<StringLengthStep>("InputString=abcdef").Output("Length"));
            // Counting from 0, position 2 of "abcdef" is "c", and 4 characters from there give
            // "cdef".
            Assert.Equal("cdef", Session.Step<StringSubstringStep>("InputString=abcdef", "StartPos=2", "Length=4").Output("OutputString"));
            Assert.Equal("abcd", Session.Step<StringConcat>("InputString1=ab", "InputString2=cd").Output("OutputString"));
            Assert.Equal("aXcaXc", Session.Step<StringSubstituteStep>("InputString=abcabc", "SearchString=b", "ReplaceString=X").Output("OutputString"));
            // To Upper changes the letters only; the leading and trailing spaces stay.
            Scripter upper = Session.Step<StringModificationStep>("InputString= abc ", "Modification=To Upper");
            Assert.Equal("Next", upper.Outcome);
            Assert.Equal(" ABC ", upper.Output("OutputString"));
            // With no InputString assigned, Trim yields an empty string and the outcome is still
            // Next.
            Scripter unset = Session.Step<StringModificationStep>("Modification=Trim");
            Assert.Equal("Next", unset.Outcome);
            Assert.Equal("", unset.Output("OutputString"));
        }

        [Fact]
        public void SubstringRangesAndBadInput()
        {
            // A range inside the input takes just that part; no length takes the rest.
            Assert.Equal("bc", Session.Step<StringSubstringStep>("InputString=abcdef", "StartPos=1", "Length=2").Output("OutputString"));
            Assert.Equal("ef", Session.Step<StringSubstringStep>("InputString=abcdef", "StartPos=4").Output("OutputString"));

            // A start of 9 is past the end of the 3-character input, so the output is empty and
            // one error is recorded, but the outcome is not Fail.
            Scripter bad = Session.Step<StringSubstringStep>("InputString=abc", "StartPos=9");
            Assert.Equal("Next", bad.Outcome);
            Assert.Equal("", bad.Output("OutputString"));
            Assert.Single(bad.Errors);
        }

        [Fact]
        public void SubstituteWithAnEmptySearchKeepsTheInput()
        {
            // An empty search string leaves the input as it is and records one error.
            Scripter session = Session.Step<StringSubstituteStep>("InputString=abc", "SearchString=", "ReplaceString=X");
            Assert.Equal("abc", session.Output("OutputString"));
            Assert.Single(session.Errors);
        }

        [Fact]
        public void FindingText()
        {
            // The first "c" in "abcabc" is at index 2; a search from index 3 finds the next one at
            // 5, and a start beyond the input gives False.
            Scripter found = Session.Step<StringFind>("InputString=abcabc", "SearchString=c");
            Assert.Equal("True", found.Outcome);
            Assert.Equal("2", found.Output("Position"));
            Assert.Equal("5", Session.Step<StringFind>("InputString=abcabc", "SearchString=c", "StartPosition=3").Output("Position"));
            Assert.Equal("False", Session.Step<StringFind>("InputString=abc", "SearchString=x").Outcome);
            Assert.Equal("False", Session.Step<StringFind>("InputString=abc", "SearchString=a", "StartPosition=9").Outcome);

            List<string> lines = new List<string>();
            // The Log delegate collects the session's log lines, so the test can check that none
            // of them mentions "ignored".
            Scripter match = new Scripter { Log = lines.Add }.Then<StringFindRegex>("InputString=order 4711 shipped", "SearchPattern=\\d+");
            Assert.Equal("True", match.Outcome);
            Assert.DoesNotContain(lines, line => line.Contains("ignored"));
            Assert.Equal("4711", match.Output("MatchValue"));
            Scripter noMatch = Session.Step<StringFindRegex>("InputString=order", "SearchPattern=\\d+");
            Assert.Equal("False", noMatch.Outcome);
            Assert.Equal("", noMatch.Output("MatchValue"));
            // The pattern "(" is not a valid regex, and the step answers False instead of failing.
            Assert.Equal("False", Session.Step<StringFindRegex>("InputString=a", "SearchPattern=(").Outcome);
        }
    }
}
