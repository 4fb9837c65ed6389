/*
 * Test doubles for the service framework: GreetingWorker is a real Worker whose Run output can be
 * checked, ActionExecutable runs any delegate as an IExecutable, and RecordingTraceListener
 * captures Trace output so a test can wait for lines written on other threads. The listener
 * registers itself globally when built and stays registered until disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lannera.Afx.Services;

namespace BackEnd.Tests
{
    /// <summary>The worker that the tests' App.config names.</summary>
    public class GreetingWorker : Worker, IExecutable
    {
        public void Run()
        {
            // For example, Greeting "Hello" and UserEmail "u" give "Hello u".
            TraceInfo = Settings["Greeting"] + " " + UserEmail;
        }
    }

    public class ActionExecutable : IExecutable
    {
        private readonly Action _action;

        public ActionExecutable(Action action)
        {
            _action = action;
        }

        public string TraceInfo { get; private set; }

        public void Run()
        {
            _action();
            // Set only after the action returns, so if it throws, TraceInfo stays null.
            TraceInfo = "done";
        }
    }

    /// <summary>Collects the trace lines written while it is registered.</summary>
    public sealed class RecordingTraceListener : TraceListener
    {
        private readonly List<string> _lines = new List<string>();

        public RecordingTraceListener()
        {
            // From here on, every trace line from any thread is recorded.
            Trace.Listeners.Add(this);
        }

        public override void Write(string message)
        {
            // Each Write becomes its own entry, so text split across several Write calls is never
            // matched as one line.
            WriteLine(message);
        }

        public override void WriteLine(string message)
        {
            // Locked because traces arrive on other threads while WaitFor reads the list.
            lock (_lines) _lines.Add(message);
        }

        /// <summary>Waits up to ten seconds for a line containing text.</summary>
        public string WaitFor(string text)
        {
            // Polls every 50 ms, about 200 checks. Lines recorded before the call also match.
            for (var deadline = DateTime.Now.AddSeconds(10); DateTime.Now < deadline; Thread.Sleep(50))
            {
                lock (_lines)
                {
                    var line = _lines.FirstOrDefault(l => l.Contains(text));
                    if (line != null) return line;
                }
            }

            // Returns null on timeout rather than throwing.
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // Removed from the global collection so later tests stop feeding this instance.
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
