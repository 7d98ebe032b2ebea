/*
 * Runs an action while holding a machine-wide named mutex, so only one process at a time runs work
 * with the same instance id.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace ALBELOR.Sys
{
  public static class GlobalMutex
  {
    public static void RunSingleInstance(string instanceId, Action action)
    {
      // Get a string representation of the assembly GUID
      string execAsmGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();

      // Make a full global name
      string mutexName = $@"Global\{{{execAsmGuid}-{instanceId}}}";

      Trace.WriteLine("init mutex " + mutexName);
      // Grants everyone full control so that processes of other users can open and wait on the
      // same mutex.
      MutexAccessRule usersTakeOwnershipRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
      MutexSecurity mSec = new MutexSecurity();
      mSec.AddAccessRule(usersTakeOwnershipRule);

      bool doesNotExist;
      using (var mutex = new Mutex(false, mutexName, out doesNotExist))
      {
        mutex.SetAccessControl(mSec);

        bool hasHandle = false;

        while (!hasHandle)
        {
          try
          {
            Trace.WriteLine("wait for mutex " + mutexName);
            // Waits without a timeout; an abandoned mutex means the previous owner ended without
            // releasing it, and ownership still passes to this thread.
            hasHandle = mutex.WaitOne(-1, false);
            if (hasHandle)
              Trace.WriteLine("got mutex " + mutexName);
          }
          catch (AbandonedMutexException)
          {
            Trace.WriteLine("got abandoned mutex " + mutexName);
            hasHandle = true;
          }
        }

        // Perform your work here.
        try
        {
          action();
        }
        finally
        {
          // Releases in finally so that an exception from the action does not leave the mutex
          // held.
          if (hasHandle)
            mutex.ReleaseMutex();
        }
      }
    }
  }
}
