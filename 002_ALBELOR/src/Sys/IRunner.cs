/*
 * exposes a run state that callers can wait on for changes and signal waiters about
 */
using System;

namespace ALBELOR.Sys
{
    public interface IRunner
    {
        RunStates RunState { get;}
        bool Running { get;}
        bool Stopped { get;}
        void WaitForChange();
        void PulseAll();
        Action Changed { get; set; }
    }

    public enum RunStates { Run, Pause, Finish, Cancel}
}
