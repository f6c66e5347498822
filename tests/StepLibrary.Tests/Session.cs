using System.Collections.Generic;
using Fenrorel.StepLibrary;

namespace StepLibrary.Tests
{
    /// <summary>
    /// Runs steps the way the start command does: through the Scripter stand-in, one session each.
    /// </summary>
    internal static class Session
    {
        public static Scripter Step<T>(params string[] assignments) where T : StepBase
        {
            return new Scripter().Then<T>(assignments);
        }

        public static Scripter Then<T>(this Scripter scripter, params string[] assignments) where T : StepBase
        {
            scripter.Begin(typeof(T), assignments);
            return scripter;
        }

        public static string Output(this Scripter scripter, string name)
        {
            return scripter.Outputs()[name];
        }

        /// <summary>The last message the step sent to the dialer.</summary>
        public static string Sent(this Scripter scripter)
        {
            IList<string> sent = scripter.Dialer.Sent;
            return sent.Count == 0 ? null : sent[sent.Count - 1];
        }
    }
}
