using System;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// Helpers shared by the steps: reply token matching, session ids and timeout parsing.
    /// </summary>
    public static class LibraryUtility
    {
        /// <summary>
        /// Session ids are passed to the dialer in the SI field, which holds at most 80 characters.
        /// </summary>
        private const int MaxSessionIdLength = 80;

        /// <summary>
        /// True when the message carries the given token in its TK field. An empty token matches
        /// nothing, so a step that sent no token never claims another step's error.
        /// </summary>
        public static bool MatchesErrorMessageToken(SoftdialMessage message, string token)
        {
            return !string.IsNullOrEmpty(token) && message.GetString("TK") == token;
        }

        /// <summary>
        /// Without a session id a new unique one is made from the prefix and the identity; a given
        /// one is kept. Either way it is cut to 80 characters.
        /// </summary>
        public static void MakeUniqueSessionId(string prefix, string identity, ref string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                sessionId = string.Format("{0}{1}{2}", prefix, identity, Guid.NewGuid().ToString("N"));
            }

            if (sessionId.Length > MaxSessionIdLength)
            {
                sessionId = sessionId.Substring(0, MaxSessionIdLength);
            }
        }

        /// <summary>
        /// Whole seconds from the text, held within min..max; the default when the text is empty or
        /// not a whole number.
        /// </summary>
        public static int ParseTimeoutSeconds(string text, int defaultSeconds, int min, int max)
        {
            int seconds;
            if (!int.TryParse(text, out seconds))
            {
                return defaultSeconds;
            }

            return System.Math.Min(System.Math.Max(seconds, min), max);
        }
    }
}
