using ALBELOR.Net;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.Web
{
	/// <summary>
	/// HttpHandlerArgs is passed dursinge processing of a request for extensive dynamical prozessing of the content,
	/// or doing an example web form handling (with get and post-commands),
	/// normal handling does not need to do something with it (but it is there!)
	/// </summary>
    public class HttpHandlerArgs
    {
		/// <summary>
		/// Response is not set here; it stays null until assigned after construction.
		/// </summary>
		public HttpHandlerArgs(ISimpleSession session, HttpRequest request)
        {
            Session = session;
            Request = request;
        }
		public HttpRequest Request;
        public ISimpleSession Session;
		public IProtocolResponse Response;
    }
}
