/*
 * Runs a parameterless delegate on a control's UI thread. The synchronous form blocks and returns
 * the delegate's result, and the asynchronous form posts it without waiting. Both run the delegate
 * inline when the caller is already on that thread.
 */
using System;
using System.Windows.Forms;

namespace ALBELOR.UI.Client.Win
{
  public static class ControlExtensions
  {

    public static object InvokeSynchronousOnUIThread(this Control control, Delegate invoker)
    {
      if (control.InvokeRequired)
        return control.Invoke(invoker);
      else
        return invoker.DynamicInvoke();
    }

    public static void InvokeAsynchronousOnUIThread(this Control control, Delegate invoker)
    {
      if (control.InvokeRequired)
        control.BeginInvoke(invoker);
      else
        invoker.DynamicInvoke();
    }

  }
}
