/*
 * Exposes a handler's command callbacks as an untyped sequence of Delegate objects.
 */
using System;
using System.Collections.Generic;

namespace ALBELOR.MQ
{
    public interface ICommandHandler
    {
        IEnumerable<Delegate> GetCommandDelegates();
    }
}
