using System;
using System.Collections.Generic;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using ALBELOR.UI.Web;

namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// A session the web server drives directly: it is told about a websocket through
    /// NotifyClientCallBack and answers "call" actions with HandleRequestActions.
    /// </summary>
    public interface IServerSession : ISimpleSession
    {
        bool NeedsRefresh { get; }
        bool NotifyClient();
        Action NotifyClientCallBack { get; set; }
        /// <summary>
        /// The encoded message list that tells the client to pull the changes with a call.
        /// </summary>
        string PullMessageList { get; }
        string HandleRequestActions(HttpRequest request, IList<HttpAction> actions);
        void TerminateAndUpdate();
    }

    /// <summary>
    /// What controllers and UIContext ask of the session that renders a VNode tree.
    /// </summary>
    public interface ISession : IServerSession
    {
        new bool NeedsRefresh { get; set; }
        bool NeedsResync { get; set; }
        void Refresh(TimeSpan delay);
        void SetSelection(VNodePos focus, VNodePos anchor);
        void SetFocusTo(Style style, object target, object section, FocusFlags flags);
        void QueueCommand(Action action);
        void QueueCommand(Func<bool> func);
        void QueuePoolWorker(Action action, Action finalaction);
        Languages Language { get; }
    }

    /// <summary>
    /// Creates the sessions of an application for the web server.
    /// </summary>
    public interface ISessionFactory
    {
        /// <summary>
        /// False refuses the request before any session is made for it.
        /// </summary>
        bool ValidateRequestBeforeCreatingSession(HttpRequest request);
        ISimpleSession ConstructSession(Server server, SessionStartupInfo info);
    }
}
