/*
 * Builds SOAP 1.1 request envelopes from plain objects and posts them over HTTP, returning the
 * parsed XML reply. GetParameters turns a value into XML element text by recursing through
 * strings, numbers, key/value pairs, sequences and the public fields of reference types.
 * GetRequest wraps that text in an envelope for one operation, and Action sends an envelope built
 * this way with a SOAPAction header and loads the response into an XmlDocument.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;

namespace ALBELOR.Sys;

[PublicAPI]
public class SOAPTools
{
    /// <summary>
    /// Marks a class whose field elements GetParameters wraps in one outer element; a null Name
    /// falls back to the class name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EntityNameAttribute : Attribute
    {
        public string Name;
        public EntityNameAttribute(string name = null)
        {
            Name = name;
        }
    }
    
    public static string GetParameters(object obj)
    {
        // Order matters: string is itself IEnumerable, so it must match before the sequence case
        // or it would be split into characters. A Dictionary<string, object> falls to the sequence
        // case and becomes one element per entry.
        switch (obj) {
            case string s: return WebUtility.HtmlEncode(s);
            case int i: return i.ToString();
            case decimal d: return d.ToString(CultureInfo.InvariantCulture);
            case KeyValuePair<string, object> kvp: return $"<{kvp.Key}>{GetParameters(kvp.Value)}</{kvp.Key}>";
            case IEnumerable enu: return string.Join(Environment.NewLine, enu.Cast<object>().Select(GetParameters));
            case null: return string.Empty;
        }

        var type = obj.GetType();
        // Value types other than int and decimal, such as bool, long or DateTime, are rejected
        // here rather than reflected.
        if (type.IsValueType) throw new Exception($"unhandled soap value type {type}");
        FieldInfo[] fields = type.GetFields();
        // Only public fields are written, not properties. Example: fields A = "x&y" and B = 3 give
        // "<A>x&amp;y</A>" and "<B>3</B>" on separate lines.
        var str = string.Join(Environment.NewLine, fields.Select(f => $"<{f.Name}>{GetParameters(f.GetValue(obj))}</{f.Name}>"));
        var attr = type.GetCustomAttributes(true).OfType<EntityNameAttribute>().FirstOrDefault();
        if (attr != null)
        {
            var name = attr.Name ?? type.Name;
            return $"<{name}>{str}</{name}>";
        }
        return str;
    }
    
    public static string GetRequest(string serviceUrl, string operation, object? parameters)
    {
        return $"<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"{serviceUrl}\">\n   \t<SOAP-ENV:Body>\n   \t  <ns1:{operation}>\n   \t   <parameters>\n            {GetParameters(parameters)}\n   \t   </parameters>\n   \t  </ns1:{operation}>\n   \t</SOAP-ENV:Body>\n</SOAP-ENV:Envelope>";
    }

    public static HttpWebRequest CreateRequestForUrl(string serviceUrl)
    {
        var request = (HttpWebRequest)WebRequest.Create(serviceUrl);
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        return request;
    }

    public static XmlDocument Action(string serviceUrl, string operation, string soapRequest)
    {
        HttpWebRequest request = CreateRequestForUrl(serviceUrl);
        request.ContentType = "text/xml; charset=\"utf-8\"";
        request.Headers.Add("Accept-Encoding: gzip, deflate");
        request.Method = "POST";
        // The SOAPAction value is the service URL and operation joined by '#', in quotes.
        request.Headers.Add($"SOAPAction: \"{serviceUrl}#{operation}\"");
        Trace.WriteLine(serviceUrl);
        Trace.WriteLine(soapRequest);
        byte[] bytes = Encoding.UTF8.GetBytes(soapRequest);
        // ContentLength is set before the body is written because the request stream is opened
        // right after.
        request.ContentLength = bytes.Length;
        using (Stream requestStream = request.GetRequestStream()) requestStream.Write(bytes, 0, bytes.Length);
        using WebResponse response = request.GetResponse();
        using var streamReader = new StreamReader(response.GetResponseStream());
        var str = streamReader.ReadToEnd();
        Trace.WriteLine(str);
        var xmlDocument = new XmlDocument();
        // LoadXml throws if the reply body is not well-formed XML.
        xmlDocument.LoadXml(str);
        return xmlDocument;
    }
}
