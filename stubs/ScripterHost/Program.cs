// Stand-in for the Scripter host program: a console start that does the Scripter's part and no more. It runs
// steps of the step library or the screens by class name, one after another in one call session, hands them
// the dialer replies given, and prints the messages, traces, errors, outcome and public readable properties.
//
// ScripterHost [--set Name=Value]... Step [Prop=Value]... [--returns A,B] [--reply MESSAGE]... [--expire]
//              [--then Step ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenrorel.StepLibrary;

namespace ScripterHost
{
    public static class Program
    {
        /// <summary>How long a step may run on its own timer before the start gives up on it.</summary>
        private static readonly TimeSpan WaitBound = TimeSpan.FromSeconds(150);

        private const string Usage = "usage: ScripterHost [--set Name=Value]... Step [Prop=Value]... [--returns A,B] [--reply MESSAGE]... [--expire] [--then Step ...]";

        private class Run
        {
            public Type Step;
            public List<string> Assignments = new List<string>();
            public string[] Returns = new string[0];
            public List<string> Replies = new List<string>();
            public bool Expire;
        }

        public static int Main(string[] args)
        {
            Scripter scripter = new Scripter { Log = Console.WriteLine };
            List<Run> runs = new List<Run>();
            Run run = null;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--set": Set(scripter, args[++i]); break;
                        case "--then": run = null; break;
                        case "--returns": run.Returns = args[++i].Split(','); break;
                        case "--reply": run.Replies.Add(args[++i]); break;
                        case "--expire": run.Expire = true; break;
                        default:
                            if (run == null)
                            {
                                run = new Run { Step = FindStep(args[i]) };
                                runs.Add(run);
                            }
                            else
                            {
                                run.Assignments.Add(args[i]);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                runs.Clear();
            }
            if (runs.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            foreach (Run step in runs)
            {
                Console.WriteLine("== " + step.Step.Name);
                try
                {
                    scripter.Begin(step.Step, step.Assignments, step.Returns);
                }
                catch (ArgumentException e)
                {
                    Console.Error.WriteLine(e.Message);
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                foreach (string reply in step.Replies)
                {
                    scripter.Reply(reply.Replace("$TK", scripter.LastToken));
                }
                if (step.Expire && scripter.ExpireTimer())
                {
                    Console.WriteLine("  (timer fired)");
                }
                string outcome = scripter.Wait(WaitBound);
                if (!scripter.Finished)
                {
                    Console.WriteLine("No outcome");
                    return 1;
                }
                Console.WriteLine("Outcome: " + (outcome ?? "(none: the step ended without a branch)"));
                foreach (KeyValuePair<string, string> output in scripter.Outputs())
                {
                    Console.WriteLine("  {0} = {1}", output.Key, output.Value);
                }
                if (scripter.ScriptEnded)
                {
                    break;
                }
            }
            return 0;
        }

        private static Type FindStep(string name)
        {
            Type step = new[] { typeof(StartScript).Assembly, typeof(Screens.Result).Assembly }
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(StepBase).IsAssignableFrom(t));
            if (step == null)
            {
                throw new ArgumentException("No step class named " + name);
            }
            return step;
        }

        /// <summary>Session state: Script.Name and CallRecord.Name fields, Recording keys, or a Scripter property.</summary>
        private static void Set(Scripter scripter, string setting)
        {
            int equals = setting.IndexOf('=');
            string name = setting.Substring(0, equals);
            string value = setting.Substring(equals + 1);
            if (name.StartsWith("Script."))
            {
                scripter.Variables["var_" + name.Substring("Script.".Length)] = value;
            }
            else if (name.StartsWith("CallRecord."))
            {
                scripter.CallRecord[name.Substring("CallRecord.".Length)] = value;
            }
            else if (name == "Recording")
            {
                scripter.RecordingKeys.Add(value);
            }
            else if (name == "ScriptsLocation")
            {
                scripter.ScriptsLocation = new Uri(Path.GetFullPath(value) + "/");
            }
            else
            {
                PropertyInfo property = typeof(Scripter).GetProperty(name);
                if (property == null || property.GetSetMethod() == null)
                {
                    throw new ArgumentException("No session setting named " + name);
                }
                property.SetValue(scripter, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }
}
