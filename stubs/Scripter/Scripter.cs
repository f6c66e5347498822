// Stand-in for the Scripter host: one call session. It creates a step, attaches itself, binds the step's
// properties through their public setters, begins it, hands it dialer replies, fires its timer and reads its
// public getters back. It runs no script: whoever drives it (stubs/ScripterHost, a test) says what runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenrorel.Mdn.SDConnection;
using Fenrorel.Mdn2;

namespace Fenrorel.StepLibrary
{
    public class Scripter
    {
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();
        private readonly List<ProcessStartInfo> _heldShellCommands = new List<ProcessStartInfo>();

        public Scripter()
        {
            Dialer = new Dialer();
            Identity = "agent1";
            CampaignName = "campaign1";
            TenantDescriptor = "tenant1";
            CallData = "";
            UpdatedCallData = "";
            MediaData = "";
            Connected = true;
            RecordingKeys = new HashSet<string>();
            Variables = new SessionDataDictionary();
            CallRecord = new Dictionary<string, string>();
            ScriptsLocation = new Uri(Directory.GetCurrentDirectory() + "/");
            ScriptLocation = "|main.xml";
            Errors = new List<string>();
        }

        public Dialer Dialer { get; private set; }

        /// <summary>Receives each line the session prints: messages, traces and errors.</summary>
        public Action<string> Log { get; set; }

        public string Identity { get; set; }
        public string CampaignName { get; set; }
        public string TenantDescriptor { get; set; }
        public string CallData { get; set; }
        public string UpdatedCallData { get; set; }
        public string MediaData { get; set; }
        public bool Connected { get; set; }
        public bool InFollowUp { get; set; }
        public int UserPermissions { get; set; }
        public bool LogSensitiveData { get; set; }
        public Uri ScriptsLocation { get; set; }
        public string ScriptLocation { get; set; }

        /// <summary>The keys being recorded on this call ("" for a recording without a key).</summary>
        public HashSet<string> RecordingKeys { get; private set; }

        /// <summary>The session's variables; a script field Name is the entry "var_Name".</summary>
        public SessionDataDictionary Variables { get; private set; }

        /// <summary>The call record's fields, such as IsTransfer.</summary>
        public Dictionary<string, string> CallRecord { get; private set; }

        public List<string> Errors { get; private set; }

        public bool ScriptEnded { get; private set; }
        public string ExitCode { get; private set; }
        public bool UpdateBindings { get; private set; }

        /// <summary>The step running now, or the last one.</summary>
        public StepBase Step { get; private set; }

        public string Outcome
        {
            get { return Step.Outcome; }
        }

        /// <summary>True once the step has ended with an outcome, ended the script or been left to the host.</summary>
        public bool Finished
        {
            get { return Step.Finished && !Step.Faulted; }
        }

        /// <summary>The TK of the last message a step sent.</summary>
        public string LastToken
        {
            get
            {
                IList<string> sent = Dialer.Sent;
                return sent.Count == 0 ? null : new SoftdialMessage(sent[sent.Count - 1]).GetString("TK");
            }
        }

        /// <summary>Creates the step, binds "Name=Value" assignments and begins it, with the designer's runtime return values.</summary>
        public StepBase Begin(Type stepType, IEnumerable<string> assignments, IEnumerable<string> returnValues = null)
        {
            Step = (StepBase)Activator.CreateInstance(stepType);
            Step.Attach(this, returnValues ?? new string[0]);
            foreach (string assignment in assignments)
            {
                int equals = assignment.IndexOf('=');
                string name = equals < 0 ? assignment : assignment.Substring(0, equals);
                PropertyInfo property = stepType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || property.GetSetMethod() == null)
                {
                    throw new ArgumentException(string.Format("{0} has no property {1} to set", stepType.Name, name));
                }
                try
                {
                    property.SetValue(Step, equals < 0 ? null : assignment.Substring(equals + 1));
                }
                catch (TargetInvocationException e)
                {
                    ReportError(string.Format("Setting {0} threw {1}", name, e.InnerException.Message));
                    Step.Finish(true);
                    return Step;
                }
            }
            if (stepType.IsDefined(typeof(SubScriptAttribute), true))
            {
                Write(string.Format("{0} is a subscript: the Scripter runs it; this stand-in runs no subscript.", stepType.Name));
                Step.Finish(false);
                return Step;
            }
            Step.Run(Step.BeginStep);
            return Step;
        }

        public void Reply(string message)
        {
            Write("< " + message);
            Step.Deliver(new SoftdialMessage(message));
        }

        /// <summary>Fires the running step's timer at once; false when it has none running.</summary>
        public bool ExpireTimer()
        {
            return Step.ExpireTimer();
        }

        /// <summary>Waits up to the bound for the step to end, and gives its outcome (null when it has none).</summary>
        public string Wait(TimeSpan bound)
        {
            Step.Wait(bound);
            return Step.Outcome;
        }

        /// <summary>Every public readable property of the step.</summary>
        public Dictionary<string, string> Outputs()
        {
            return Step.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null)
                .ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(Step)));
        }

        public void EndScript(StepBase step, string exitCode, bool updateBindings)
        {
            ScriptEnded = true;
            ExitCode = exitCode;
            UpdateBindings = updateBindings;
            Write(string.Format("Script exit: code {0}, update bindings {1}", exitCode, updateBindings));
            step.Finish(false);
        }

        public void CacheItem(string key, object value)
        {
            _cache[key] = value;
        }

        public bool GetCacheItem(string key, out object value)
        {
            return _cache.TryGetValue(key, out value);
        }

        public void GetSessionDataDictionary(StepBase step, out SessionDataDictionary data)
        {
            data = Variables;
        }

        /// <summary>Starts the command at once when now; else holds it until the next screen step begins.</summary>
        public void ClientShellExecute(StepBase step, string fileName, string parameters, bool now)
        {
            ProcessStartInfo command = new ProcessStartInfo(fileName, parameters ?? "");
            if (now)
            {
                Execute(command);
            }
            else
            {
                _heldShellCommands.Add(command);
            }
        }

        internal void RunHeldShellCommands()
        {
            foreach (ProcessStartInfo command in _heldShellCommands)
            {
                Execute(command);
            }
            _heldShellCommands.Clear();
        }

        internal Dictionary<string, string> Fields(DataFieldCategory category)
        {
            return category == DataFieldCategory.Script ? Variables : CallRecord;
        }

        internal static string FieldKey(DataFieldCategory category, string name)
        {
            return category == DataFieldCategory.Script ? "var_" + name : name;
        }

        internal void Send(string message)
        {
            Write("> " + message);
            Dialer.Receive(message);
        }

        internal void ReportError(string text)
        {
            lock (Errors)
            {
                Errors.Add(text);
            }
            Write("  error: " + text);
        }

        internal void Write(string line)
        {
            if (Log != null)
            {
                Log(line);
            }
        }

        private void Execute(ProcessStartInfo command)
        {
            Write(string.Format("  shell: {0} {1}", command.FileName, command.Arguments));
            try
            {
                Process.Start(command).Dispose();
            }
            catch (Exception e)
            {
                ReportError(string.Format("Shell execute of {0} failed: {1}", command.FileName, e.Message));
            }
        }
    }
}
