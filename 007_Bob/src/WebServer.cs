/*
 * Opens one ProtocolSocket per address string and passes each ready request, wrapped as
 * HttpHandlerArgs, to the handler given at construction, returning the response that handler sets.
 */
using ALBELOR.Net;
using ALBELOR.UI.Manager;
using ALBELOR.UI.Web;

namespace Bob {
	public class WebServer {
		public Action<HttpHandlerArgs> HandleRequest;

		public WebServer(Action<HttpHandlerArgs> handleRequest) => HandleRequest = handleRequest;

		public void Listen(params string[] addrPortCerts) {
			foreach (string addrPortCert in addrPortCerts)
				_ = new ProtocolSocket(new IPAddressAndPort(addrPortCert), RequestCallback);
		}

		IProtocolResponse RequestCallback(ProtocolRequest request) {
			// A request that is not yet Ready gets a null response.
			if (!request.Ready) return null!;

			var args = new HttpHandlerArgs(null as ISimpleSession, (HttpRequest)request);
			HandleRequest(args);

			return args.Response;
		}
	}
}
