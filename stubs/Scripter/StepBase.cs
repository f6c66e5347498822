// Stand-in for the Scripter host SDK: the base class of every step. The Scripter stand-in (Scripter.cs)
// begins a step, hands it dialer messages and fires its timer; one call at a time, as the host does.
using System;
using System.Collections.Generic;
using System.Threading;
using Fenrorel.Mdn.SDConnection;
using Fenrorel.StepBase;

namespace Fenrorel.StepBase
{
    /// <summary>A runtime branch the designer gave a step.</summary>
    public interface IReturnValue
    {
        string Value { get; }
    }
}

namespace Fenrorel.StepLibrary
{
    public abstract class StepBase
    {
        private readonly object _callbackLock = new object();
        private readonly object _stateLock = new object();
        private readonly ManualResetEventSlim _finished = new ManualResetEventSlim(false);
        private bool _ended;
        private Timer _timer;
        private int _timerRun;

        protected StepBase()
        {
            MessageHandler = new Dictionary<string, Action<SoftdialMessage>>();
            ReturnValues = new List<IReturnValue>();
        }

        public abstract void BeginStep();

        /// <summary>By default a step that times out raises an error and ends with "Fail".</summary>
        public virtual void TimerExpired()
        {
            RaiseErrorNotification(string.Format("{0} timed out", GetType().Name));
            EndStep("Fail");
        }

        internal string Outcome { get; private set; }

        internal bool Faulted { get; private set; }

        internal bool Finished
        {
            get { return _finished.IsSet; }
        }

        protected Scripter Scripter { get; private set; }

        protected Dictionary<string, Action<SoftdialMessage>> MessageHandler { get; private set; }

        protected List<IReturnValue> ReturnValues { get; private set; }

        protected string Identity
        {
            get { return Scripter.Identity; }
        }

        protected string CampaignName
        {
            get { return Scripter.CampaignName; }
        }

        protected string TenantDescriptor
        {
            get { return Scripter.TenantDescriptor; }
        }

        protected string CallData
        {
            get { return Scripter.CallData; }
            set { Scripter.CallData = value; }
        }

        protected string UpdatedCallData
        {
            get { return Scripter.UpdatedCallData; }
        }

        protected string MediaData
        {
            get { return Scripter.MediaData; }
        }

        /// <summary>"mainScript|currentScript", relative to the Scripter's ScriptsLocation.</summary>
        protected string ScriptLocation
        {
            get { return Scripter.ScriptLocation; }
        }

        /// <summary>The first call ends the step and stops its timer; later calls are traced and ignored.</summary>
        protected void EndStep(string code)
        {
            if (!End(code, false))
            {
                StepTrace("EndStep({0}) ignored: the step has ended", code);
            }
        }

        /// <summary>One timer a step: a new one replaces the last. It fires TimerExpired once unless the step has ended.</summary>
        protected void StartTimer(int seconds)
        {
            lock (_stateLock)
            {
                StopTimer();
                int run = _timerRun;
                _timer = new Timer(state => FireTimer(run), null, seconds * 1000L, Timeout.Infinite);
            }
        }

        protected void StopTimer()
        {
            lock (_stateLock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                _timerRun++;
            }
        }

        protected void SendMessage(string message)
        {
            Scripter.Send(message);
        }

        protected void RaiseErrorNotification(string text)
        {
            Scripter.ReportError(text);
        }

        protected void StepTrace(string text)
        {
            Scripter.Write("  trace: " + text);
        }

        protected void StepTrace(string format, params object[] args)
        {
            StepTrace(string.Format(format, args));
        }

        protected bool IsConnected()
        {
            return Scripter.Connected;
        }

        protected bool IsInFollowUp()
        {
            return Scripter.InFollowUp;
        }

        protected bool IsRecording()
        {
            return Scripter.RecordingKeys.Count > 0;
        }

        protected bool IsRecording(string key)
        {
            return Scripter.RecordingKeys.Contains(key);
        }

        protected string GetFieldValue(DataFieldCategory category, string name)
        {
            string value;
            Scripter.Fields(category).TryGetValue(Scripter.FieldKey(category, name), out value);
            return value;
        }

        protected void SetFieldValue(DataFieldCategory category, string name, string value)
        {
            Scripter.Fields(category)[Scripter.FieldKey(category, name)] = value;
        }

        protected int GetUserPermissions()
        {
            return Scripter.UserPermissions;
        }

        internal void Attach(Scripter scripter, IEnumerable<string> returnValues)
        {
            Scripter = scripter;
            foreach (string value in returnValues)
            {
                ReturnValues.Add(new ReturnValue(value));
            }
        }

        /// <summary>Runs BeginStep, a message handler or TimerExpired, one at a time; an exception leaves the step with no outcome.</summary>
        internal void Run(Action action)
        {
            lock (_callbackLock)
            {
                if (Finished)
                {
                    return;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Scripter.ReportError(string.Format("{0} threw {1}", GetType().Name, e));
                    Finish(true);
                }
            }
        }

        internal void Deliver(SoftdialMessage message)
        {
            Run(() =>
            {
                Action<SoftdialMessage> handler;
                if (MessageHandler.TryGetValue(message.Type, out handler))
                {
                    handler(message);
                }
            });
        }

        /// <summary>Fires the running timer at once; false when none is running.</summary>
        internal bool ExpireTimer()
        {
            int run;
            lock (_stateLock)
            {
                if (_timer == null)
                {
                    return false;
                }
                run = _timerRun;
            }
            FireTimer(run);
            return true;
        }

        /// <summary>Ends the step without a branch: the script exits, the step faulted, or the host runs it.</summary>
        internal void Finish(bool faulted)
        {
            End(null, faulted);
        }

        private bool End(string outcome, bool faulted)
        {
            lock (_stateLock)
            {
                if (_ended)
                {
                    return false;
                }
                _ended = true;
                Outcome = outcome;
                Faulted = faulted;
                StopTimer();
            }
            _finished.Set();
            return true;
        }

        internal bool Wait(TimeSpan bound)
        {
            return _finished.Wait(bound);
        }

        private void FireTimer(int run)
        {
            lock (_stateLock)
            {
                if (run != _timerRun || _ended)
                {
                    return;
                }
                StopTimer();
            }
            Run(TimerExpired);
        }

        private class ReturnValue : IReturnValue
        {
            public ReturnValue(string value)
            {
                Value = value;
            }

            public string Value { get; private set; }
        }
    }

    /// <summary>
    /// Stand-in for the screen step base: there is no screen renderer, so a screen step runs the shell
    /// commands held for the next screen and ends with "Next"; its inputs are bound and outputs read back.
    /// </summary>
    public abstract class BdfStepBase : StepBase
    {
        public override void BeginStep()
        {
            Scripter.RunHeldShellCommands();
            EndStep("Next");
        }
    }
}
