// Stand-in for the dialer the steps talk to: it records each message a step sends, in order. Its replies
// are handed to the session by whoever drives it (the start command, a test), through Scripter.Reply.
using System.Collections.Generic;

namespace Fenrorel.StepLibrary
{
    public class Dialer
    {
        private readonly List<string> _sent = new List<string>();

        public IList<string> Sent
        {
            get { lock (_sent) { return _sent.ToArray(); } }
        }

        public void Receive(string message)
        {
            lock (_sent)
            {
                _sent.Add(message);
            }
        }
    }
}
