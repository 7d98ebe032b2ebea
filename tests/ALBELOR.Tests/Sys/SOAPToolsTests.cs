using System.Collections.Generic;
using ALBELOR.Net;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class SOAPToolsTests
    {
        /// <summary>
        /// The element is named "order" instead of after the class.
        /// </summary>
        [SOAPTools.EntityName("order")]
        public class Order
        {
            /// <summary>
            /// The "&amp;" must come out escaped in the envelope.
            /// </summary>
            public string Item = "tea & cake";
            public int Count = 2;
        }

        [Test]
        public void ActionPostsTheEnvelopeAndReturnsTheReplyDocument()
        {
            string soapAction = null, body = null;
            // Port 0 makes the server pick a free port, read back from ListenerPort.
            var server = new ProtocolSocket(new IPAddressAndPort("127.0.0.1:0"), request =>
            {
                // Only a request whose Ready is true is recorded and answered.
                if (request is not HttpRequest { Ready: true } http)
                    return null;
                // The header name is looked up with its colon.
                soapAction = http.GetHeaderVal("SOAPAction:");
                body = http.ContentText;
                return new HttpResponse("<Envelope><Body><total>7.50</total></Body></Envelope>");
            });
            try
            {
                var url = "http://127.0.0.1:" + server.ListenerPort + "/shop";
                var request = SOAPTools.GetRequest(url, "PlaceOrder", new object[] { new Order(), new KeyValuePair<string, object>("note", "quick") });

                var reply = SOAPTools.Action(url, "PlaceOrder", request);

                Assert.AreEqual("7.50", reply.SelectSingleNode("//total").InnerText);
                // SOAPAction is the quoted URL with "#" and the action name appended.
                Assert.AreEqual("\"" + url + "#PlaceOrder\"", soapAction);
                StringAssert.Contains("<ns1:PlaceOrder>", body);
                // Fields become child elements in declaration order, with their text escaped.
                StringAssert.Contains("<order><Item>tea &amp; cake</Item>", body);
                StringAssert.Contains("<Count>2</Count></order>", body);
                StringAssert.Contains("<note>quick</note>", body);
            }
            finally
            {
                server.Close();
            }
        }
    }
}
