/*
 * Holds HTTP header names normalized by PrepareKeyForHeader into their trimmed form with a
 * trailing colon, as a name appears at the start of a raw header line.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text.RegularExpressions;
using System;

namespace ALBELOR.Net;

public sealed class HttpHeaderFields
{
    public const string Separator = ":";

    /// <summary>
    /// Trims the key and appends the separator only when it is missing, e.g. " Host " and "Host:"
    /// both become "Host:"; a key whose colon is followed by spaces keeps just that one colon after
    /// trimming.
    /// </summary>
    public static string PrepareKeyForHeader(string key)
    {
        key = key.Trim();
        if (!key.EndsWith(Separator))
            key = key + Separator;
        return key;
    }

    /// <summary>
    /// These are static readonly rather than const because each value comes from a method call
    /// during type initialization.
    /// </summary>
    public static readonly string AcceptLanguage = PrepareKeyForHeader("Accept-Language");
    public static readonly string UserAgent = PrepareKeyForHeader("User-Agent");
    public static readonly string AcceptEncoding = PrepareKeyForHeader("Accept-Encoding");
    public static readonly string Host = PrepareKeyForHeader("Host");
    public static readonly string ForwardedHost = PrepareKeyForHeader("X-Forwarded-Host");
    public static readonly string ForwardedProto = PrepareKeyForHeader("X-Forwarded-Proto");
    public static readonly string ContentType = PrepareKeyForHeader("Content-Type");
    public static readonly string ChunkSize = PrepareKeyForHeader("Chunk-Size");
    public static readonly string ContentLength = PrepareKeyForHeader("Content-Length");
    public static readonly string ForwardedFor = PrepareKeyForHeader("X-Forwarded-For");
    public static readonly string Connection = PrepareKeyForHeader("Connection");
    public static readonly string Range = PrepareKeyForHeader("Range");
    public static readonly string RealIP = PrepareKeyForHeader("X-Real-IP");
    public static readonly string Tag = PrepareKeyForHeader("X-ALBELORClient-Tag");
    public static readonly string IfNoneMatch = PrepareKeyForHeader("If-None-Match");
    public static readonly string Cookie = PrepareKeyForHeader("Cookie");
    public static readonly string Origin = PrepareKeyForHeader("Origin");
    public static readonly string Referer = PrepareKeyForHeader("Referer");
    public static readonly string Authorization = PrepareKeyForHeader("Authorization");
    
    public static readonly string SecWebSocketKey = PrepareKeyForHeader("Sec-WebSocket-Key");
    public static readonly string SecWebSocketProcotol = PrepareKeyForHeader("Sec-WebSocket-Protocol");
}
