using ALBELOR.MQ;
using System;

namespace ALBELOR.UI.React
{
    // used for busy UI (action in progress)
    public record CommandAction(
        ICommand Command, 
        Action<Exception> OnError = null,
        Action OnSuccess = null
        );
}
