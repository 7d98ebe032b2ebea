#!/usr/bin/env python3
"""Stand-in for the web services the 006 Net clients call, which can't be reached here:

    maps.google.com       /maps/api/directions/{xml,json}   Google Directions     (GoogleAPI.Directions)
    maps.google.com       /maps/api/elevation/{xml,json}    Google Elevation      (GoogleAPI.Elevation)
    maps.google.de        /maps                              Google Maps links     (GoogleAPI.Query)
    chart.apis.google.com /chart                             Google Chart pie/QR   (GoogleAPI.Chart)
    ajax.googleapis.com   /ajax/services/language/translate  Google Translate v1   (GoogleAPI.Translate)
    api.wunderground.com  /auto/wui/geo/{ForecastXML,WXCurrentObXML,AlertsXML,GeoLookupXML}/index.xml
                                                             Weather Underground   (ForecastAPI)
    icons-ecast.wxug.com  /i/c/<style>/<name>.gif            weather icons         (ForecastAPI.ForecastIcon)
    www.geoplugin.net     /xml.gp                            geoPlugin             (IPLocatorAPI.GeoPlugin*)
    api.hostip.info       /get_xml.php                       hostip.info           (IPLocatorAPI.HostIP*)

    python3 stubs/webapi/webapi_standin.py [--port PORT]

Binds 127.0.0.1 only; --port 0 (the default) picks a free port. Prints one line
"webapi stand-in on http://127.0.0.1:PORT" once it listens. Python 3 standard library only.

It is meant to be used as an HTTP proxy (http_proxy=http://127.0.0.1:PORT): a request line with an
absolute URL names the service by its host. A request with a plain path is matched by its path
alone (the https Translate client is pointed at http://127.0.0.1:PORT/ajax/... directly).

Every answer is computed from the request; nothing is canned:
- a place name is geocoded by hashing it to a point in central Europe ("lat,lng" stays as given);
  a name without any letter or digit is not found;
- routes go straight from point to point (distance = great circle x road factor, duration from
  the mode's speed), split into three steps with encoded polylines;
- elevation and weather are smooth functions of latitude/longitude; a place is named from its
  rounded coordinates; an IPv4 address maps to a point (private/reserved addresses are unknown);
- translation swaps the words of a small glossary (de, en, fr, es, it, nl; a word's first form is
  written); other words stay;
- pie charts, QR-like codes (the module pattern is a hash of the data, not a readable QR code)
  and icons are drawn into PNG / GIF images.
Times (observation, forecast dates) come from the clock.
"""
import argparse, hashlib, json, math, struct, sys, time, zlib
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

# ---------------------------------------------------------------------------------------------
# shared helpers


def h(text, salt=""):
    """A stable 256-bit integer for text."""
    return int.from_bytes(hashlib.sha256((salt + "\0" + text).encode("utf-8")).digest(), "big")


def fmt(x, digits=7):
    s = ("%." + str(digits) + "f") % x
    return s.rstrip("0").rstrip(".") if "." in s else s


def haversine(a, b):
    lat1, lng1, lat2, lng2 = map(math.radians, (a[0], a[1], b[0], b[1]))
    d = math.sin((lat2 - lat1) / 2) ** 2 + math.cos(lat1) * math.cos(lat2) * math.sin((lng2 - lng1) / 2) ** 2
    return 2 * 6371000 * math.asin(min(1, math.sqrt(d)))


def bearing(a, b):
    lat1, lng1, lat2, lng2 = map(math.radians, (a[0], a[1], b[0], b[1]))
    y = math.sin(lng2 - lng1) * math.cos(lat2)
    x = math.cos(lat1) * math.sin(lat2) - math.sin(lat1) * math.cos(lat2) * math.cos(lng2 - lng1)
    return (math.degrees(math.atan2(y, x)) + 360) % 360


def encode_polyline(points):
    out, plat, plng = [], 0, 0
    for lat, lng in points:
        ilat, ilng = int(round(lat * 1e5)), int(round(lng * 1e5))
        for v in (ilat - plat, ilng - plng):
            v = ~(v << 1) if v < 0 else v << 1
            while v >= 0x20:
                out.append(chr((0x20 | (v & 0x1f)) + 63))
                v >>= 5
            out.append(chr(v + 63))
        plat, plng = ilat, ilng
    return "".join(out)


def decode_polyline(text):
    points, i, lat, lng = [], 0, 0, 0
    while i < len(text):
        vals = []
        for _ in range(2):
            shift = result = 0
            while True:
                b = ord(text[i]) - 63
                i += 1
                result |= (b & 0x1f) << shift
                shift += 5
                if b < 0x20:
                    break
            vals.append(~(result >> 1) if result & 1 else result >> 1)
        lat += vals[0]
        lng += vals[1]
        points.append((lat * 1e-5, lng * 1e-5))
    return points


def parse_point(text):
    """(lat, lng) for "lat,lng", else None."""
    parts = text.split(",")
    if len(parts) != 2:
        return None
    try:
        lat, lng = float(parts[0]), float(parts[1])
    except ValueError:
        return None
    if not (-90 <= lat <= 90 and -180 <= lng <= 180):
        return None
    return lat, lng


def geocode(place):
    """(lat, lng) for a place text, or None when it names nothing."""
    place = " ".join(place.replace("+", " ").split())
    p = parse_point(place.replace(" ", ""))
    if p:
        return p
    if not any(c.isalnum() for c in place):
        return None
    v = h(place.lower(), "geocode")
    return 46.0 + (v % 900000) / 100000.0, 5.0 + ((v >> 32) % 1000000) / 100000.0


def pretty_place(place):
    """The address as the service writes it back: "Main Street 5, 10115 Berlin"."""
    place = " ".join(place.replace("+", " ").split())
    return ", ".join(part.strip() for part in place.split(",") if part.strip())


SYLLABLES = ["ber", "lin", "han", "ost", "wald", "dorf", "au", "bach", "heim", "stein", "feld", "burg",
             "mar", "tel", "ro", "sa", "ven", "ka", "li", "no", "ter", "mon", "val", "del"]

# (iso, name, continent, currency, symbol, rate, tz_short, tz_unix, utc offset); picked by longitude band
COUNTRIES = [
    (-180, "US", "United States", "NA", "USD", "$", 1.0, "PST", "America/Los_Angeles", -8),
    (-105, "US", "United States", "NA", "USD", "$", 1.0, "CST", "America/Chicago", -6),
    (-82, "US", "United States", "NA", "USD", "$", 1.0, "EST", "America/New_York", -5),
    (-60, "BR", "Brazil", "SA", "BRL", "R$", 5.0, "BRT", "America/Sao_Paulo", -3),
    (-20, "GB", "United Kingdom", "EU", "GBP", "\u00a3", 0.8, "GMT", "Europe/London", 0),
    (2, "FR", "France", "EU", "EUR", "\u20ac", 0.9, "CET", "Europe/Paris", 1),
    (7, "DE", "Germany", "EU", "EUR", "\u20ac", 0.9, "CET", "Europe/Berlin", 1),
    (15, "PL", "Poland", "EU", "PLN", "z\u0142", 4.0, "CET", "Europe/Warsaw", 1),
    (24, "FI", "Finland", "EU", "EUR", "\u20ac", 0.9, "EET", "Europe/Helsinki", 2),
    (37, "RU", "Russia", "EU", "RUB", "\u20bd", 90.0, "MSK", "Europe/Moscow", 3),
    (60, "IN", "India", "AS", "INR", "\u20b9", 83.0, "IST", "Asia/Kolkata", 5),
    (97, "CN", "China", "AS", "CNY", "\u00a5", 7.2, "CST", "Asia/Shanghai", 8),
    (125, "JP", "Japan", "AS", "JPY", "\u00a5", 150.0, "JST", "Asia/Tokyo", 9),
    (140, "AU", "Australia", "OC", "AUD", "$", 1.5, "AEST", "Australia/Sydney", 10),
]


def country_of(lat, lng):
    row = COUNTRIES[0]
    for r in COUNTRIES:
        if lng >= r[0]:
            row = r
    return row


def place_of(lat, lng):
    """A made-up but stable place for a point: city, region, country, time zone."""
    key = "%.2f,%.2f" % (lat, lng)
    v = h(key, "place")
    city = "".join(SYLLABLES[(v >> (5 * i)) % len(SYLLABLES)] for i in range(2 + v % 2)).capitalize()
    region = "".join(SYLLABLES[(v >> (40 + 5 * i)) % len(SYLLABLES)] for i in range(2)).capitalize()
    c = country_of(lat, lng)
    return {"city": city, "region": region, "region_code": region[:2].upper(), "iso": c[1], "country": c[2],
            "continent": c[3], "currency": c[4], "symbol": c[5], "rate": c[6], "tz_short": c[7], "tz_unix": c[8],
            "offset": c[9], "zip": "%05d" % (v % 100000), "wmo": "%05d" % ((v >> 20) % 100000)}


def elevation_of(lat, lng):
    return 250.0 + 900.0 * math.sin(math.radians(lat * 3.0)) * math.cos(math.radians(lng * 2.0)) \
        + 300.0 * math.sin(math.radians(lng * 7.0 + lat))


def xml_doc(root, body, decl=True):
    return (('<?xml version="1.0" encoding="UTF-8"?>\n' if decl else "") + "<%s>\n%s</%s>\n" % (root, body, root.split()[0]))


def el(name, value):
    return "<%s>%s</%s>" % (name, escape(str(value)), name)


def q1(qs, name, default=""):
    return qs.get(name, [default])[0]


# ---------------------------------------------------------------------------------------------
# Google Directions

SPEED = {"driving": 80 / 3.6, "walking": 5 / 3.6, "bicycling": 16 / 3.6}
FACTOR = {"driving": 1.25, "walking": 1.2, "bicycling": 1.2}
COMPASS_EN = ["north", "northeast", "east", "southeast", "south", "southwest", "west", "northwest"]
COMPASS_DE = ["Norden", "Nordosten", "Osten", "S\u00fcdosten", "S\u00fcden", "S\u00fcdwesten", "Westen", "Nordwesten"]


def distance_text(m, lang):
    if m < 1000:
        return "%d m" % m
    km = "%.1f" % (m / 1000.0)
    return (km.replace(".", ",") if lang == "de" else km) + " km"


def duration_text(s, lang):
    mins = max(1, int(round(s / 60.0)))
    hrs, mins = divmod(mins, 60)
    if lang == "de":
        parts = (["%d Std." % hrs] if hrs else []) + (["%d Min." % mins] if mins else [])
    else:
        parts = (["%d hour%s" % (hrs, "" if hrs == 1 else "s")] if hrs else []) + \
                (["%d min%s" % (mins, "" if mins == 1 else "s")] if mins else [])
    return " ".join(parts)


def directions(qs):
    lang = q1(qs, "language", "en")
    mode = q1(qs, "mode", "driving").lower()
    origin, destination = q1(qs, "origin"), q1(qs, "destination")
    if not origin or not destination or mode not in SPEED:
        return {"status": "INVALID_REQUEST", "routes": []}
    wp_text = q1(qs, "waypoints")
    optimize = wp_text.startswith("optimize:true|")
    if optimize:
        wp_text = wp_text[len("optimize:true|"):]
    waypoints = [w for w in wp_text.split("|") if w] if wp_text else []
    if len(waypoints) > 8:
        return {"status": "MAX_WAYPOINTS_EXCEEDED", "routes": []}
    names = [origin] + waypoints + [destination]
    points = [geocode(n) for n in names]
    if any(p is None for p in points):
        return {"status": "NOT_FOUND", "routes": []}
    order = list(range(len(waypoints)))
    if optimize and waypoints:   # nearest neighbour from the origin
        order, here, left = [], points[0], list(range(len(waypoints)))
        while left:
            nxt = min(left, key=lambda i: haversine(here, points[1 + i]))
            order.append(nxt)
            left.remove(nxt)
            here = points[1 + nxt]
    seq = [0] + [1 + i for i in order] + [len(names) - 1]
    avoid = q1(qs, "avoid")
    routes = [make_route(names, points, seq, order, mode, avoid, lang, 1.0, "")]
    if q1(qs, "alternatives") == "true":
        routes.append(make_route(names, points, seq, order, mode, avoid, lang, 1.12, "alt"))
    return {"status": "OK", "routes": routes}


def make_route(names, points, seq, order, mode, avoid, lang, detour, salt):
    factor = FACTOR[mode] * detour * (1.08 if avoid == "highways" and mode == "driving" else 1.0)
    speed = SPEED[mode] * (0.8 if avoid == "highways" and mode == "driving" else 1.0)
    legs, overview, roads = [], [], []
    for a, b in zip(seq, seq[1:]):
        pa, pb = points[a], points[b]
        dist = int(round(haversine(pa, pb) * factor))
        dur = int(round(dist / speed))
        # three steps along the straight line, the middle one bending off it a little
        v = h(names[a] + "|" + names[b], "route" + salt)
        bend = ((v % 200) - 100) / 10000.0
        mid1 = (pa[0] + (pb[0] - pa[0]) / 3 + bend, pa[1] + (pb[1] - pa[1]) / 3 - bend)
        mid2 = (pa[0] + 2 * (pb[0] - pa[0]) / 3 - bend, pa[1] + 2 * (pb[1] - pa[1]) / 3 + bend)
        corners = [pa, mid1, mid2, pb]
        road = "B%d" % (1 + v % 500) if mode == "driving" and avoid != "highways" else "L%d" % (1 + v % 900)
        roads.append(road)
        head = int((bearing(pa, pb) + 22.5) // 45) % 8
        if lang == "de":
            texts = ["Auf <b>%s</b> nach <b>%s</b> Richtung <b>%s</b>" % (road, COMPASS_DE[head], escape(pretty_place(names[b]))),
                     "Weiter auf <b>%s</b>" % road, "Ziel <b>%s</b> erreicht" % escape(pretty_place(names[b]))]
        else:
            texts = ["Head <b>%s</b> on <b>%s</b> toward <b>%s</b>" % (COMPASS_EN[head], road, escape(pretty_place(names[b]))),
                     "Continue onto <b>%s</b>" % road, "Arrive at <b>%s</b>" % escape(pretty_place(names[b]))]
        shares = [0.25, 0.6, 0.15]
        steps = []
        for i in range(3):
            sd = int(round(dist * shares[i]))
            steps.append({"travel_mode": mode.upper(), "start_location": corners[i], "end_location": corners[i + 1],
                          "polyline": encode_polyline([corners[i], corners[i + 1]]),
                          "duration": (int(round(dur * shares[i])), duration_text(dur * shares[i], lang)),
                          "html_instructions": texts[i], "distance": (sd, distance_text(sd, lang))})
        legs.append({"steps": steps, "duration": (dur, duration_text(dur, lang)), "distance": (dist, distance_text(dist, lang)),
                     "start_location": pa, "end_location": pb,
                     "start_address": pretty_place(names[a]), "end_address": pretty_place(names[b])})
        overview.extend(corners if not overview else corners[1:])
    summary = " / ".join(dict.fromkeys(roads))
    warnings = ["Walking directions are in beta. Use caution." if lang != "de" else
                "Fu\u00dfg\u00e4ngerrouten sind in der Betaphase. Bitte seien Sie vorsichtig."] if mode == "walking" else []
    return {"summary": summary, "legs": legs, "copyrights": "Map data \u00a9%d webapi stand-in" % datetime.now().year,
            "overview_polyline": encode_polyline(overview), "waypoint_order": order, "warnings": warnings}


def directions_xml(r):
    out = [el("status", r["status"])]
    for route in r["routes"]:
        out.append("<route>")
        out.append(el("summary", route["summary"]))
        for leg in route["legs"]:
            out.append("<leg>")
            for s in leg["steps"]:
                out.append("<step>%s%s%s<polyline>%s</polyline><duration>%s%s</duration>%s<distance>%s%s</distance></step>" % (
                    el("travel_mode", s["travel_mode"]), loc_xml("start_location", s["start_location"]),
                    loc_xml("end_location", s["end_location"]), el("points", s["polyline"]),
                    el("value", s["duration"][0]), el("text", s["duration"][1]), el("html_instructions", s["html_instructions"]),
                    el("value", s["distance"][0]), el("text", s["distance"][1])))
            out.append("<duration>%s%s</duration><distance>%s%s</distance>%s%s%s%s" % (
                el("value", leg["duration"][0]), el("text", leg["duration"][1]), el("value", leg["distance"][0]),
                el("text", leg["distance"][1]), loc_xml("start_location", leg["start_location"]),
                loc_xml("end_location", leg["end_location"]), el("start_address", leg["start_address"]),
                el("end_address", leg["end_address"])))
            out.append("</leg>")
        out.append(el("copyrights", route["copyrights"]))
        out.append("<overview_polyline>%s</overview_polyline>" % el("points", route["overview_polyline"]))
        out.extend(el("waypoint_index", i) for i in route["waypoint_order"])
        out.extend(el("warnings", w) for w in route["warnings"])
        out.append("</route>")
    return xml_doc("DirectionsResponse", "\n".join(out) + "\n")


def loc_xml(name, p):
    return "<%s><lat>%s</lat><lng>%s</lng></%s>" % (name, fmt(p[0]), fmt(p[1]), name)


def directions_json(r):
    def loc(p):
        return {"lat": round(p[0], 7), "lng": round(p[1], 7)}
    routes = []
    for route in r["routes"]:
        legs = []
        for leg in route["legs"]:
            steps = [{"travel_mode": s["travel_mode"], "start_location": loc(s["start_location"]),
                      "end_location": loc(s["end_location"]), "polyline": {"points": s["polyline"]},
                      "duration": {"value": s["duration"][0], "text": s["duration"][1]},
                      "html_instructions": s["html_instructions"],
                      "distance": {"value": s["distance"][0], "text": s["distance"][1]}} for s in leg["steps"]]
            legs.append({"steps": steps, "duration": {"value": leg["duration"][0], "text": leg["duration"][1]},
                         "distance": {"value": leg["distance"][0], "text": leg["distance"][1]},
                         "start_location": loc(leg["start_location"]), "end_location": loc(leg["end_location"]),
                         "start_address": leg["start_address"], "end_address": leg["end_address"], "via_waypoint": []})
        routes.append({"summary": route["summary"], "legs": legs, "copyrights": route["copyrights"],
                       "overview_polyline": {"points": route["overview_polyline"]},
                       "warnings": route["warnings"], "waypoint_order": route["waypoint_order"]})
    return json.dumps({"status": r["status"], "routes": routes}, ensure_ascii=False, indent=1)


# ---------------------------------------------------------------------------------------------
# Google Elevation

def parse_points(text):
    if text.startswith("enc:"):
        return decode_polyline(text[4:])
    pts = [parse_point(p) for p in text.split("|") if p]
    return None if any(p is None for p in pts) else pts


def elevation(qs):
    locations, path = q1(qs, "locations"), q1(qs, "path")
    if locations:
        pts = parse_points(locations)
    elif path:
        pts = parse_points(path)
        try:
            samples = int(q1(qs, "samples", "0"))
        except ValueError:
            samples = 0
        if pts is None or len(pts) < 2 or samples < 2:
            return {"status": "INVALID_REQUEST", "results": []}
        # samples points evenly spaced along the path
        seglen = [haversine(a, b) for a, b in zip(pts, pts[1:])]
        total, sampled = sum(seglen), []
        for i in range(samples):
            want, j = total * i / (samples - 1), 0
            while j < len(seglen) - 1 and want > seglen[j]:
                want -= seglen[j]
                j += 1
            t = 0 if seglen[j] == 0 else min(1.0, want / seglen[j])
            a, b = pts[j], pts[j + 1]
            sampled.append((a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t))
        pts = sampled
    else:
        return {"status": "INVALID_REQUEST", "results": []}
    if not pts or len(pts) > 512:
        return {"status": "INVALID_REQUEST", "results": []}
    return {"status": "OK", "results": [{"location": p, "elevation": elevation_of(*p),
                                         "resolution": 4.77 + 76.35 * abs(math.sin(math.radians(p[0] * 11)))} for p in pts]}


def elevation_xml(r):
    out = [el("status", r["status"])]
    for x in r["results"]:
        out.append("<result>%s%s%s</result>" % (loc_xml("location", x["location"]), el("elevation", fmt(x["elevation"])),
                                                el("resolution", fmt(x["resolution"]))))
    return xml_doc("ElevationResponse", "\n".join(out) + "\n")


def elevation_json(r):
    return json.dumps({"status": r["status"], "results": [
        {"location": {"lat": x["location"][0], "lng": x["location"][1]}, "elevation": x["elevation"],
         "resolution": x["resolution"]} for x in r["results"]]}, indent=1)


# ---------------------------------------------------------------------------------------------
# Google Maps link

def maps_page(qs):
    q, saddr, daddr = q1(qs, "q"), q1(qs, "saddr"), q1(qs, "daddr")
    named = [(n, geocode(n)) for n in ([saddr, daddr] if q1(qs, "f") == "d" else [q]) if n]
    if q1(qs, "output") == "kml":
        marks = "".join("<Placemark><name>%s</name><Point><coordinates>%s,%s,0</coordinates></Point></Placemark>" % (
            escape(pretty_place(n)), fmt(p[1]), fmt(p[0])) for n, p in named if p)
        return "application/vnd.google-earth.kml+xml", xml_doc('kml xmlns="http://earth.google.com/kml/2.2"',
                                                                "<Document>%s</Document>\n" % marks)
    rows = "".join("<li>%s: %s</li>" % (escape(pretty_place(n)), "%s,%s" % (fmt(p[0]), fmt(p[1])) if p else "not found")
                   for n, p in named)
    return "text/html; charset=utf-8", "<!DOCTYPE html><html><head><title>Maps</title></head><body><ul>%s</ul></body></html>\n" % rows


# ---------------------------------------------------------------------------------------------
# images: PNG and GIF writers

def png(width, height, rows):
    """rows: list of bytes, each width*3 RGB."""
    raw = b"".join(b"\0" + r for r in rows)

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0)) + \
        chunk(b"IDAT", zlib.compress(raw, 6)) + chunk(b"IEND", b"")


def gif(width, height, palette, pixels):
    """palette: up to 256 (r,g,b); pixels: bytes of palette indexes, row by row. 9-bit codes, a
    clear code every 254 pixels keeps the LZW table from growing (valid, uncompressed LZW)."""
    pal = b"".join(bytes(c) for c in palette) + b"\0" * (3 * (256 - len(palette)))
    clear, end = 256, 257
    codes = []
    for i, p in enumerate(pixels):
        if i % 254 == 0:
            codes.append(clear)
        codes.append(p)
    codes.append(end)
    bits, nbits, data = 0, 0, bytearray()
    for c in codes:
        bits |= c << nbits
        nbits += 9
        while nbits >= 8:
            data.append(bits & 0xff)
            bits >>= 8
            nbits -= 8
    if nbits:
        data.append(bits & 0xff)
    blocks = b"".join(bytes([len(data[i:i + 255])]) + bytes(data[i:i + 255]) for i in range(0, len(data), 255))
    return b"GIF89a" + struct.pack("<HHBBB", width, height, 0xf7, 0, 0) + pal + \
        b"," + struct.pack("<HHHHB", 0, 0, width, height, 0) + b"\x08" + blocks + b"\0;"


def hex_color(text):
    text = text.strip().lstrip("#")
    try:
        return tuple(int(text[i:i + 2], 16) for i in (0, 2, 4)) if len(text) in (6, 8) else None
    except ValueError:
        return None


def chart_size(qs, default=(100, 100)):
    try:
        w, h_ = (int(x) for x in q1(qs, "chs").lower().split("x"))
    except ValueError:
        return default
    return (w, h_) if 0 < w <= 1000 and 0 < h_ <= 1000 and w * h_ <= 300000 else None


def pie_chart(qs):
    size = chart_size(qs)
    if size is None:
        return None
    w, h_ = size
    data = q1(qs, "chd")
    try:
        values = [max(0.0, float(v)) for v in data.split(":", 1)[1].replace("|", ",").split(",") if v] if ":" in data else []
    except ValueError:
        values = []
    total = sum(values)
    colors = [hex_color(c) for c in q1(qs, "chco").replace("|", ",").split(",") if c]
    colors = [c for c in colors if c]
    base = colors[0] if len(colors) == 1 else (255, 153, 0)
    if len(colors) <= 1:   # shades of one colour, as the service does
        n = max(1, len(values))
        colors = [tuple(int(c + (255 - c) * i / (n + 1)) for c in base) for i in range(n)]
    cx, cy = w / 2.0, h_ / 2.0
    r = max(1.0, min(w, h_) / 2.0 - 4)
    thick = int(r / 5) if q1(qs, "cht") == "p3" else 0
    ry = r * (0.6 if thick else 1.0)
    bounds, acc = [], 0.0
    for v in values:
        acc += v
        bounds.append(acc / total if total else 0)
    rows = []
    for y in range(h_):
        row = bytearray()
        for x in range(w):
            dx, dy = (x + 0.5 - cx) / r, (y + 0.5 - cy + thick / 2.0) / ry
            col = (255, 255, 255)
            slab = False
            if dx * dx + dy * dy > 1 and thick:
                dy2 = (y + 0.5 - cy - thick / 2.0) / ry
                slab = dx * dx + dy2 * dy2 <= 1 and dy > 0
                dy = dy2 if slab else dy
            if total and (dx * dx + dy * dy <= 1):
                frac = ((math.atan2(dx, -dy) / (2 * math.pi)) + 1) % 1
                i = next(k for k, b in enumerate(bounds) if frac <= b or k == len(bounds) - 1)
                col = colors[i % len(colors)]
                if slab:
                    col = tuple(c * 2 // 3 for c in col)
            row += bytes(col)
        rows.append(bytes(row))
    return png(w, h_, rows)


def qr_chart(qs):
    size = chart_size(qs)
    data = q1(qs, "chl")
    if size is None or not data:
        return None
    w, h_ = size
    level, margin = (q1(qs, "chld", "L") + "|4").split("|")[:2]
    try:
        margin = int(margin)
    except ValueError:
        margin = 4
    n = 21 + 4 * min(9, len(data.encode("utf-8")) // 17)   # grows with the data like QR versions
    v = h(data + "|" + q1(qs, "choe", "UTF-8") + "|" + level, "qr")
    bits = hashlib.sha256(str(v).encode()).digest()
    while len(bits) * 8 < n * n:
        bits += hashlib.sha256(bits).digest()
    dark = [[(bits[(y * n + x) // 8] >> ((y * n + x) % 8)) & 1 for x in range(n)] for y in range(n)]
    for ox, oy in ((0, 0), (n - 7, 0), (0, n - 7)):   # finder patterns
        for y in range(-1, 8):
            for x in range(-1, 8):
                if 0 <= ox + x < n and 0 <= oy + y < n:
                    ring = max(abs(x - 3), abs(y - 3))
                    dark[oy + y][ox + x] = 1 if ring in (0, 1, 3) else 0
    for i in range(8, n - 8):   # timing patterns
        dark[6][i] = dark[i][6] = 1 - i % 2
    total = n + 2 * margin
    scale = max(1, min(w, h_) // total)
    offx, offy = (w - total * scale) // 2, (h_ - total * scale) // 2
    rows = []
    for y in range(h_):
        my = (y - offy) // scale - margin
        row = bytearray()
        for x in range(w):
            mx = (x - offx) // scale - margin
            on = 0 <= mx < n and 0 <= my < n and dark[my][mx]
            row += b"\0\0\0" if on else b"\xff\xff\xff"
        rows.append(bytes(row))
    return png(w, h_, rows)


ICON_STYLES = "abcdefghik"
ICON_COLORS = {"clear": (255, 200, 0), "sunny": (255, 200, 0), "partlycloudy": (230, 210, 120), "mostlycloudy": (170, 170, 180),
               "cloudy": (150, 150, 160), "rain": (60, 110, 200), "snow": (235, 240, 255), "fog": (200, 200, 200),
               "tstorms": (90, 70, 140)}


def icon_gif(style, name):
    if style not in ICON_STYLES or not name.endswith(".gif"):
        return None
    name = name[:-4]
    size = 42 + 2 * ICON_STYLES.index(style)
    sky = (135, 190, 235) if style in "abc" else (255, 255, 255)
    fg = ICON_COLORS.get(name, tuple((h(name, "icon") >> s) & 0xff for s in (0, 8, 16)))
    palette = [sky, fg, (80, 80, 80)]
    px = bytearray()
    c = (size - 1) / 2.0
    for y in range(size):
        for x in range(size):
            d = math.hypot(x - c, y - c)
            px.append(2 if abs(d - size / 3.0) < 0.8 else 1 if d < size / 3.0 else 0)
    return gif(size, size, palette, bytes(px))


# ---------------------------------------------------------------------------------------------
# Google Translate v1

LANGS = ["en", "de", "fr", "es", "it", "nl"]
GLOSSARY = [
    ("hello", "hallo", "bonjour", "hola", "ciao", "hallo"),
    ("world", "welt", "monde", "mundo", "mondo", "wereld"),
    ("good", "gut|guten|gute|gutes", "bon|bonne", "bueno|buenos|buenas", "buono|buona", "goed|goede"),
    ("morning", "morgen", "matin", "ma\u00f1ana", "mattina", "ochtend"),
    ("day", "tag", "jour", "d\u00eda", "giorno", "dag"),
    ("night", "nacht", "nuit", "noche", "notte", "nacht"),
    ("house", "haus", "maison", "casa", "casa", "huis"),
    ("the", "die|der|das|den|dem", "le|la|les", "el|la|los|las", "il|la|lo", "de|het"),
    ("and", "und", "et", "y", "e", "en"),
    ("is", "ist", "est", "es", "\u00e8", "is"),
    ("weather", "wetter", "temps", "tiempo", "tempo", "weer"),
    ("today", "heute", "aujourd'hui", "hoy", "oggi", "vandaag"),
    ("thank", "danke", "merci", "gracias", "grazie", "dank"),
    ("you", "du", "tu", "t\u00fa", "tu", "je"),
    ("yes", "ja", "oui", "s\u00ed", "s\u00ec", "ja"),
    ("no", "nein", "non", "no", "no", "nee"),
    ("cat", "katze", "chat", "gato", "gatto", "kat"),
    ("dog", "hund", "chien", "perro", "cane", "hond"),
    ("water", "wasser", "eau", "agua", "acqua", "water"),
    ("city", "stadt", "ville", "ciudad", "citt\u00e0", "stad"),
    ("street", "stra\u00dfe", "rue", "calle", "strada", "straat"),
    ("beautiful", "sch\u00f6n|sch\u00f6ne|sch\u00f6nen", "beau|belle", "bonito|bonita", "bello|bella", "mooi|mooie"),
    ("small", "klein|kleine|kleinen", "petit|petite", "peque\u00f1o|peque\u00f1a", "piccolo|piccola", "klein|kleine"),
    ("big", "gro\u00df|gro\u00dfe|gro\u00dfen", "grand|grande", "grande", "grande", "groot|grote"),
]


def translate(qs):
    pair = q1(qs, "langpair").split("|")
    text = q1(qs, "q")
    if q1(qs, "v") != "1.0":
        return {"responseData": None, "responseDetails": "invalid version", "responseStatus": 400}
    if len(pair) != 2 or pair[1] not in LANGS or (pair[0] and pair[0] not in LANGS):
        return {"responseData": None, "responseDetails": "invalid translation language pair", "responseStatus": 400}
    if not text.strip():
        return {"responseData": None, "responseDetails": "could not reliably detect source language", "responseStatus": 400}
    words = text.split(" ")
    src = pair[0]
    if not src:   # detect: the language whose glossary knows most words
        src = max(LANGS, key=lambda l: sum(1 for w in words for row in GLOSSARY if w.lower().strip(".,!?") in row[LANGS.index(l)].split("|")))
    si, ti = LANGS.index(src), LANGS.index(pair[1])
    out = []
    for w in words:
        core = w.strip(".,!?;:")
        lead, tail = w[:w.find(core)] if core else "", w[w.find(core) + len(core):] if core else w
        row = next((r for r in GLOSSARY if core.lower() in r[si].split("|")), None)
        t = row[ti].split("|")[0] if row else core
        if core[:1].isupper():
            t = t[:1].upper() + t[1:]
        out.append(lead + t + tail)
    data = {"translatedText": " ".join(out)}
    if not pair[0]:
        data["detectedSourceLanguage"] = src
    return {"responseData": data, "responseDetails": None, "responseStatus": 200}


# ---------------------------------------------------------------------------------------------
# Weather Underground (XML API)

CONDITIONS = [("clear", "Clear"), ("partlycloudy", "Partly Cloudy"), ("mostlycloudy", "Mostly Cloudy"),
              ("cloudy", "Overcast"), ("rain", "Rain"), ("snow", "Snow"), ("fog", "Fog"), ("tstorms", "Thunderstorm")]


def weather_of(lat, lng, day=0):
    """Weather at a point; day shifts the forecast days."""
    v = h("%.2f,%.2f,%d" % (lat, lng, day), "weather")
    temp_c = round(30.0 - 0.55 * abs(lat) + 4.0 * math.sin(math.radians(lng * 3)) + ((v % 60) - 30) / 10.0, 1)
    humidity = 35 + v % 60
    wind_mph = round(2 + (v >> 8) % 28 + (8 if abs(lat) > 60 else 0), 1)
    wind_deg = (v >> 16) % 360
    if humidity > 85:
        icon = "fog" if wind_mph < 6 else "snow" if temp_c < 0 else "rain"
    elif humidity > 70:
        icon = "snow" if temp_c < 0 else "tstorms" if temp_c > 25 else "cloudy"
    else:
        icon = ["clear", "partlycloudy", "mostlycloudy"][(v >> 24) % 3]
    pressure = 1013 + ((v >> 32) % 40) - 20 - (elevation_of(lat, lng) / 100.0 if day == 0 else 0)
    return {"temp_c": temp_c, "temp_f": round(temp_c * 9 / 5 + 32, 1), "humidity": humidity, "wind_mph": wind_mph,
            "wind_deg": wind_deg, "icon": icon, "weather": dict(CONDITIONS)[icon], "pressure_mb": round(pressure),
            "dewpoint_c": round(temp_c - (100 - humidity) / 5.0), "pop": (v >> 40) % 10 * 10 if icon in ("rain", "snow", "tstorms") else (v >> 40) % 3 * 10,
            "visibility_km": 1.0 if icon == "fog" else 10.0 + (v >> 48) % 20}


def compass(deg):
    return ["North", "NNE", "NE", "ENE", "East", "ESE", "SE", "SSE", "South", "SSW", "SW", "WSW", "West", "WNW", "NW", "NNW"][int((deg + 11.25) // 22.5) % 16]


def station_id(lat, lng):
    a, b = int(round((lat + 90) * 100)), int(round((lng + 180) * 100))
    body = "%04X%04X" % (a, b)
    return "IWX" + body + "%X" % (sum(int(c, 16) for c in body) % 16)


def station_point(ident):
    """(lat, lng) of a personal weather station id made by station_id, or None."""
    ident = ident.upper()
    if len(ident) != 12 or not ident.startswith("IWX"):
        return None
    try:
        body, check = ident[3:11], int(ident[11], 16)
        a, b = int(body[:4], 16), int(body[4:], 16)
    except ValueError:
        return None
    if sum(int(c, 16) for c in body) % 16 != check or a > 18000 or b > 36000:
        return None
    return a / 100.0 - 90, b / 100.0 - 180


def icao_of(lat, lng):
    v = h("%.1f,%.1f" % (lat, lng), "icao")
    c = country_of(lat, lng)[1]
    prefix = {"US": "K", "DE": "ED", "GB": "EG", "FR": "LF", "PL": "EP", "FI": "EF", "RU": "UU", "BR": "SB", "IN": "VI", "CN": "ZB",
              "JP": "RJ", "AU": "YS"}.get(c, "X")
    return (prefix + "".join(chr(65 + (v >> (5 * i)) % 26) for i in range(4)))[:4]


def local_now(place):
    return datetime.now(timezone(timedelta(hours=place["offset"])))


def rfc822(dt, offset):
    return dt.strftime("%a, %d %b %Y %H:%M:%S ") + ("%+03d00" % offset)


def wx_query(qs):
    """(lat, lng) of the query=... parameter, or None."""
    q = q1(qs, "query").strip()
    if not q:
        return None
    return geocode(q)


def icon_sets(icon):
    return "<icons>%s</icons>" % "".join(
        '<icon_set name="%s"><icon_url>http://icons-ecast.wxug.com/i/c/%s/%s.gif</icon_url></icon_set>' % (n, l, icon)
        for n, l in (("Default", "a"), ("Smiley", "b"), ("Generic", "c"), ("Old School", "d"), ("Cartoon", "e"),
                     ("Mobile", "f"), ("Simple", "g"), ("Contemporary", "h"), ("Helen", "i"), ("Incredible", "k")))


def observation(qs):
    ident = q1(qs, "ID")
    p = station_point(ident) if ident else wx_query(qs)
    if p is None:
        # the service answered an unknown station or place with an observation whose fields are empty
        empty = "".join("<%s></%s>" % (n, n) for n in (
            "station_id", "observation_time", "weather", "temperature_string", "temp_f", "temp_c",
            "relative_humidity", "wind_string", "pressure_mb", "icon"))
        return xml_doc("current_observation", "<display_location><full></full></display_location>"
                       "<observation_location><full></full></observation_location>" + empty + "\n")
    lat, lng = p
    place, w = place_of(lat, lng), weather_of(lat, lng)
    now = local_now(place)
    epoch = int(time.time())
    sid = ident.upper() if ident else station_id(round(lat + 0.01, 2), round(lng + 0.01, 2))
    slat, slng = station_point(sid)
    feels = "NA"
    windchill_c = round(13.12 + 0.6215 * w["temp_c"] - 11.37 * (w["wind_mph"] * 1.609) ** 0.16 + 0.3965 * w["temp_c"] * (w["wind_mph"] * 1.609) ** 0.16) \
        if w["temp_c"] <= 10 and w["wind_mph"] > 3 else None
    heat_c = round(w["temp_c"] + 0.1 * (w["humidity"] - 40)) if w["temp_c"] >= 27 else None
    full = "%s, %s" % (place["city"], place["region"])
    body = [
        "<credit>Weather Underground NOAA Weather Station</credit>",
        "<credit_URL>http://wunderground.com/</credit_URL>",
        '<termsofservice link="http://www.wunderground.com/weather/api/d/terms.html">This feed will be deprecated.</termsofservice>',
        "<image><url>http://icons-ecast.wxug.com/graphics/wu2/logo_130x80.png</url><title>Weather Underground</title><link>http://wunderground.com/</link></image>",
        "<display_location>%s%s%s%s%s%s%s%s%s%s%s</display_location>" % (
            el("full", full), el("city", place["city"]), el("state", place["region_code"]), el("state_name", place["region"]),
            el("country", place["iso"]), el("country_iso3166", place["iso"]), el("zip", place["zip"]), el("latitude", fmt(lat, 6)),
            el("longitude", fmt(lng, 6)), el("elevation", "%.2f" % elevation_of(lat, lng)), "<magic>1</magic><wmo>%s</wmo>" % place["wmo"]),
        "<observation_location>%s%s%s%s%s%s%s%s</observation_location>" % (
            el("full", "%s, %s" % (place_of(slat, slng)["city"], place["region"])), el("city", place_of(slat, slng)["city"]),
            el("state", place["region_code"]), el("country", place["iso"]), el("country_iso3166", place["iso"]),
            el("latitude", fmt(slat, 6)), el("longitude", fmt(slng, 6)), el("elevation", "%d ft" % round(elevation_of(slat, slng) * 3.28))),
        el("station_id", sid),
        el("station_type", "Stand-in PWS"),
        el("observation_time", "Last Updated on %s %d, %s %s" % (now.strftime("%B"), now.day, now.strftime("%I:%M %p").lstrip("0"), place["tz_short"])),
        el("observation_time_rfc822", rfc822(now, place["offset"])),
        el("observation_epoch", epoch),
        el("local_time", "%s %d, %s %s" % (now.strftime("%B"), now.day, now.strftime("%I:%M %p").lstrip("0"), place["tz_short"])),
        el("local_time_rfc822", rfc822(now, place["offset"])),
        el("local_epoch", epoch),
        el("weather", w["weather"]),
        el("temperature_string", "%s F (%s C)" % (w["temp_f"], w["temp_c"])),
        el("temp_f", w["temp_f"]), el("temp_c", w["temp_c"]),
        el("relative_humidity", "%d%%" % w["humidity"]),
        el("wind_string", "From the %s at %s MPH" % (compass(w["wind_deg"]), w["wind_mph"])),
        el("wind_dir", compass(w["wind_deg"])), el("wind_degrees", w["wind_deg"]), el("wind_mph", w["wind_mph"]),
        el("wind_gust_mph", round(w["wind_mph"] * 1.4, 1)),
        el("pressure_string", "%d mb (%.2f in)" % (w["pressure_mb"], w["pressure_mb"] * 0.02953)),
        el("pressure_mb", w["pressure_mb"]), el("pressure_in", "%.2f" % (w["pressure_mb"] * 0.02953)),
        el("dewpoint_string", "%d F (%d C)" % (round(w["dewpoint_c"] * 9 / 5 + 32), w["dewpoint_c"])),
        el("dewpoint_f", round(w["dewpoint_c"] * 9 / 5 + 32)), el("dewpoint_c", w["dewpoint_c"]),
        el("heat_index_string", feels if heat_c is None else "%d F (%d C)" % (round(heat_c * 9 / 5 + 32), heat_c)),
        el("heat_index_f", feels if heat_c is None else round(heat_c * 9 / 5 + 32)),
        el("heat_index_c", feels if heat_c is None else heat_c),
        el("windchill_string", feels if windchill_c is None else "%d F (%d C)" % (round(windchill_c * 9 / 5 + 32), windchill_c)),
        el("windchill_f", feels if windchill_c is None else round(windchill_c * 9 / 5 + 32)),
        el("windchill_c", feels if windchill_c is None else windchill_c),
        el("visibility_mi", "%.1f" % (w["visibility_km"] / 1.609)), el("visibility_km", "%.1f" % w["visibility_km"]),
        el("icon", w["icon"]),
        icon_sets(w["icon"]),
        el("icon_url_base", "http://icons-ecast.wxug.com/graphics/conds/"), el("icon_url_name", ".GIF"),
        el("forecast_url", "http://www.wunderground.com/global/stations/%s.html" % place["wmo"]),
        el("history_url", "http://www.wunderground.com/history/airport/%s/" % icao_of(lat, lng)),
        el("ob_url", "http://www.wunderground.com/cgi-bin/findweather/getForecast?query=%s,%s" % (fmt(slat, 6), fmt(slng, 6))),
    ]
    return xml_doc("current_observation", "\n".join(body) + "\n")


def date_xml(name, dt, place, attr_epoch=False):
    if attr_epoch:
        return '<%s epoch="%d">%s %s on %s %d, %d</%s>' % (name, int(dt.timestamp()), dt.strftime("%I:%M %p").lstrip("0"),
                                                           place["tz_short"], dt.strftime("%B"), dt.day, dt.year, name)
    return "<%s>%s%s%s%s%s%s%s%s%s%s%s%s%s%s%s%s</%s>" % (
        name, el("epoch", int(dt.timestamp())),
        el("pretty_short", "%s %s" % (dt.strftime("%I:%M %p").lstrip("0"), place["tz_short"])),
        el("pretty", "%s %s on %s %d, %d" % (dt.strftime("%I:%M %p").lstrip("0"), place["tz_short"], dt.strftime("%B"), dt.day, dt.year)),
        el("day", dt.day), el("month", dt.month), el("year", dt.year), el("yday", dt.timetuple().tm_yday - 1),
        el("hour", dt.hour), el("min", "%02d" % dt.minute), el("sec", dt.second), el("isdst", 0), el("monthname", dt.strftime("%B")),
        el("weekday_short", dt.strftime("%a")), el("weekday", dt.strftime("%A")), el("ampm", dt.strftime("%p")),
        el("tz_short", place["tz_short"]), name)


def sun_times(lat, lng, when):
    """Rough local sunrise/sunset hours (day length from latitude and season)."""
    decl = 23.44 * math.sin(math.radians(360 * (when.timetuple().tm_yday - 81) / 365.0))
    x = -math.tan(math.radians(max(-89, min(89, lat)))) * math.tan(math.radians(decl))
    half = 12.0 if x < -1 else 0.0 if x > 1 else math.degrees(math.acos(x)) / 15.0
    noon = 12 + (country_of(lat, lng)[9] * 15 - lng) / 15.0
    return noon - half, noon + half


def hm(hours):
    hours = max(0.0, min(23.99, hours))
    return "<hour>%d</hour><minute>%02d</minute>" % (int(hours), int((hours % 1) * 60))


def forecast(qs):
    p = wx_query(qs)
    if p is None:
        return xml_doc("forecast", '<termsofservice link="http://www.wunderground.com/weather/api/d/terms.html">This feed will be deprecated.</termsofservice>\n'
                       "<txt_forecast></txt_forecast><simpleforecast></simpleforecast>\n")
    lat, lng = p
    place = place_of(lat, lng)
    now = local_now(place)
    days, txt = [], []
    for i in range(6):
        w = weather_of(lat, lng, i + 1)
        day = (now + timedelta(days=i)).replace(hour=19, minute=0, second=0, microsecond=0)
        spread = 4 + (h("%d" % i, "%.2f,%.2f" % (lat, lng)) % 6)
        hi, lo = round(w["temp_c"] + spread / 2), round(w["temp_c"] - spread / 2)
        days.append("<forecastday>%s%s<high>%s%s</high><low>%s%s</low>%s%s%s%s%s</forecastday>" % (
            el("period", i + 1), date_xml("date", day, place),
            el("fahrenheit", round(hi * 9 / 5 + 32)), el("celsius", hi), el("fahrenheit", round(lo * 9 / 5 + 32)), el("celsius", lo),
            el("conditions", w["weather"]), el("icon", w["icon"]), icon_sets(w["icon"]),
            el("skyicon", {"clear": "sunny", "partlycloudy": "partlycloudy"}.get(w["icon"], "cloudy")), el("pop", w["pop"])))
        if i < 2:
            txt.append("<forecastday>%s%s%s%s</forecastday>" % (
                el("period", i + 1), el("icon", w["icon"]), el("title", day.strftime("%A")),
                el("fcttext", "%s. High %d\u00b0C, low %d\u00b0C." % (w["weather"], hi, lo))))
    rise, setting = sun_times(lat, lng, now)
    age = int(((now - datetime(2000, 1, 6, 18, 14, tzinfo=timezone.utc)).total_seconds() / 86400.0) % 29.53)
    lit = int(round(50 * (1 - math.cos(2 * math.pi * age / 29.53))))
    body = ['<termsofservice link="http://www.wunderground.com/weather/api/d/terms.html">This feed will be deprecated.</termsofservice>',
            "<txt_forecast>%s%s</txt_forecast>" % (el("date", now.strftime("%I:%M %p").lstrip("0") + " " + place["tz_short"]), "".join(txt)),
            "<simpleforecast>%s</simpleforecast>" % "\n".join(days),
            "<moon_phase>%s%s<current_time>%s</current_time><sunset>%s</sunset><sunrise>%s</sunrise></moon_phase>" % (
                el("percentIlluminated", lit), el("ageOfMoon", age), hm(now.hour + now.minute / 60.0), hm(setting), hm(rise))]
    return xml_doc("forecast", "\n".join(body) + "\n")


def alerts(qs):
    p = wx_query(qs)
    items = []
    if p is not None:
        lat, lng = p
        place, w = place_of(lat, lng), weather_of(lat, lng)
        now = local_now(place).replace(second=0, microsecond=0)
        found = []
        if w["temp_c"] < -5:
            found.append(("WIN", "Winter Weather Advisory", "WW", "Y", "Temperatures near %d C and snow are expected." % w["temp_c"]))
        if w["temp_c"] > 30:
            found.append(("HEA", "Heat Advisory", "HT", "Y", "Temperatures near %d C are expected." % w["temp_c"]))
        if w["wind_mph"] >= 25:
            found.append(("WND", "Wind Advisory", "WI", "Y", "Winds of %s mph with higher gusts." % w["wind_mph"]))
        for kind, desc, phen, sig, text in found:
            items.append("<AlertItem>%s%s%s%s%s%s%s</AlertItem>" % (
                el("type", kind), el("description", desc), date_xml("date", now, place, True),
                date_xml("expires", now + timedelta(hours=12), place, True),
                el("message", "...%s in effect for %s, %s...\n%s" % (desc.upper(), place["city"], place["region"], text)),
                el("phenomena", phen), el("significance", sig)))
    return xml_doc("alerts", '<termsofservice link="http://www.wunderground.com/weather/api/d/terms.html">This feed will be deprecated.</termsofservice>\n'
                   '<alert count="%d">%s</alert>\n' % (len(items), "".join(items)))


def geolookup(qs):
    p = wx_query(qs)
    if p is None:
        return xml_doc("locations", '<termsofservice link="http://www.wunderground.com/weather/api/d/terms.html">This feed will be deprecated.</termsofservice>\n')
    lat, lng = p
    place = place_of(lat, lng)
    stations = []
    for i, (dlat, dlng) in enumerate(((0.01, 0.01), (-0.03, 0.02), (0.05, -0.04))):
        slat, slng = round(lat + dlat, 2), round(lng + dlng, 2)
        sp = place_of(slat, slng)
        km = haversine((lat, lng), (slat, slng)) / 1000.0
        stations.append("<station>%s%s%s%s%s%s%s</station>" % (
            el("neighborhood", sp["city"]), el("city", place["city"]), el("state", place["region_code"]), el("country", place["iso"]),
            el("id", station_id(slat, slng)), el("distance_km", int(round(km))), el("distance_mi", int(round(km / 1.609)))))
    alat, alng = round(lat + 0.12, 2), round(lng - 0.08, 2)
    airport = "<station>%s%s%s%s%s%s</station>" % (
        el("city", place_of(alat, alng)["city"]), el("state", place["region_code"]), el("country", place["iso"]),
        el("icao", icao_of(lat, lng)), el("lat", fmt(alat, 6)), el("lon", fmt(alng, 6)))
    url = "global/stations/%s.html" % place["wmo"]
    body = ['<termsofservice link="http://www.wunderground.com/weather/api/d/terms.html">This feed will be deprecated.</termsofservice>',
            el("country", place["iso"]), el("state", place["region_code"]), el("city", place["city"]),
            el("tz_short", place["tz_short"]), el("tz_unix", place["tz_unix"]), el("lat", fmt(lat, 6)), el("lon", fmt(lng, 6)),
            el("zip", place["zip"]), el("magic", 1), el("wmo", place["wmo"]), el("requesturl", url),
            el("wuiurl", "http://www.wunderground.com/" + url),
            "<radar>%s%s</radar>" % (el("imageurl", "http://radblast-aws.wunderground.com/cgi-bin/radar/WUNIDS_composite?centerlat=%s&centerlon=%s&radius=100" % (fmt(lat, 4), fmt(lng, 4))),
                                     el("url", "http://www.wunderground.com/radar/radblast.asp?lat=%s&lon=%s" % (fmt(lat, 4), fmt(lng, 4)))),
            "<webcams><cam>%s%s%s%s%s%s%s%s</cam></webcams>" % (
                el("handle", place["city"].lower()), el("camid", "%scam1" % place["city"].lower()), el("camindex", 1),
                el("assoc_station_id", station_id(round(lat + 0.01, 2), round(lng + 0.01, 2))), el("city", place["city"]),
                el("country", place["iso"]), el("lat", fmt(lat, 6)), el("lon", fmt(lng, 6))),
            "<nearby_weather_stations><airport>%s</airport><pws>%s</pws></nearby_weather_stations>" % (airport, "".join(stations))]
    return xml_doc('location type="CITY"', "\n".join(body) + "\n")


# ---------------------------------------------------------------------------------------------
# IP geolocation

def ip_kind(ip):
    """("public", (lat, lng)) for a public IPv4 address, ("private", None) for private and reserved
    ones, ("invalid", None) for anything else."""
    parts = ip.strip().split(".")
    try:
        o = [int(x) for x in parts]
    except ValueError:
        return "invalid", None
    if len(o) != 4 or any(not 0 <= x <= 255 for x in o) or any(len(x) > 1 and x[0] == "0" for x in parts):
        return "invalid", None
    if o[0] in (0, 10, 127) or o[0] >= 224 or (o[0] == 169 and o[1] == 254) or (o[0] == 172 and 16 <= o[1] <= 31) \
            or (o[0] == 192 and o[1] == 168) or (o[0] == 100 and 64 <= o[1] <= 127):
        return "private", None
    return "public", (round(-50 + (o[0] * 256 + o[1]) / 65535.0 * 115, 4), round(-180 + (o[2] * 256 + o[3]) / 65535.0 * 360, 4))


def geoplugin(qs):
    ip = q1(qs, "ip")
    p = ip_kind(ip)[1]
    fields = ["city", "region", "areaCode", "dmaCode", "countryCode", "countryName", "continentCode", "latitude",
              "longitude", "regionCode", "regionName", "currencyCode", "currencySymbol", "currencySymbol_UTF8",
              "currencyConverter"]
    if p is None:
        values = dict.fromkeys(fields, "")
        status = 404
    else:
        place = place_of(*p)
        values = {"city": place["city"], "region": place["region"], "areaCode": "0", "dmaCode": "0",
                  "countryCode": place["iso"], "countryName": place["country"], "continentCode": place["continent"],
                  "latitude": fmt(p[0], 4), "longitude": fmt(p[1], 4), "regionCode": place["region_code"],
                  "regionName": place["region"], "currencyCode": place["currency"],
                  "currencySymbol": "".join("&#%d;" % ord(c) for c in place["symbol"]),
                  "currencySymbol_UTF8": place["symbol"], "currencyConverter": fmt(place["rate"], 4)}
        status = 200
    body = [el("geoplugin_request", ip), el("geoplugin_status", status),
            el("geoplugin_credit", "Some of the returned data includes GeoLite data created by MaxMind, available from http://www.maxmind.com.")]
    # the currency symbol comes as XML character references, e.g. &#8364;
    body += [el("geoplugin_" + f, values[f]) if f != "currencySymbol" else "<geoplugin_%s>%s</geoplugin_%s>" % (f, values[f], f)
             for f in fields]
    return xml_doc("geoPlugin", "\t" + "\n\t".join(body) + "\n")


def hostip(qs):
    ip = q1(qs, "ip")
    kind, p = ip_kind(ip)
    if p is None:
        name, country = ("(Private Address)", "(Private Address)") if kind == "private" else ("(Unknown City?)", "(Unknown Country?)")
        abbrev, where = "XX", ""
    else:
        place = place_of(*p)
        name, country, abbrev = "%s, %s" % (place["city"], place["region_code"]), place["country"].upper(), place["iso"]
        where = ("<!-- Co-ordinates are available as lng,lat -->\n<ipLocation><gml:pointProperty>"
                 '<gml:Point srsName="http://www.opengis.net/gml/srs/epsg.xml#4326"><gml:coordinates>%s,%s</gml:coordinates>'
                 "</gml:Point></gml:pointProperty></ipLocation>" % (fmt(p[1], 4), fmt(p[0], 4)))
    body = ("<gml:description>This is the Hostip Lookup Service</gml:description>\n<gml:name>hostip</gml:name>\n"
            "<gml:boundedBy><gml:Null>inapplicable</gml:Null></gml:boundedBy>\n<gml:featureMember><Hostip>\n%s\n%s\n%s\n%s\n%s\n"
            "</Hostip></gml:featureMember>\n" % (el("ip", ip), el("gml:name", name), el("countryName", country),
                                                 el("countryAbbrev", abbrev), where))
    return '<?xml version="1.0" encoding="ISO-8859-1" ?>\n' + xml_doc(
        'HostipLookupResultSet version="1.0.1" xmlns:gml="http://www.opengis.net/gml" '
        'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" '
        'xsi:noNamespaceSchemaLocation="http://www.hostip.info/api/hostip-1.0.1.xsd"', body, decl=False)


# ---------------------------------------------------------------------------------------------
# HTTP

XML = "text/xml; charset=UTF-8"
JSON = "application/json; charset=UTF-8"


def route(host, path, qs):
    """(status, content type, body bytes or str) for a request."""
    host = (host or "").split(":")[0].lower()
    known = {"maps.google.com", "maps.google.de", "chart.apis.google.com", "ajax.googleapis.com", "api.wunderground.com",
             "icons-ecast.wxug.com", "www.geoplugin.net", "api.hostip.info"}
    if host in known or host in ("127.0.0.1", "localhost", ""):
        if path in ("/maps/api/directions/xml", "/maps/api/directions/json") and host in ("maps.google.com", "127.0.0.1", "localhost", ""):
            r = directions(qs)
            return (200, XML, directions_xml(r)) if path.endswith("xml") else (200, JSON, directions_json(r))
        if path in ("/maps/api/elevation/xml", "/maps/api/elevation/json"):
            r = elevation(qs)
            return (200, XML, elevation_xml(r)) if path.endswith("xml") else (200, JSON, elevation_json(r))
        if path == "/maps":
            ctype, body = maps_page(qs)
            return 200, ctype, body
        if path == "/chart":
            cht = q1(qs, "cht")
            img = qr_chart(qs) if cht == "qr" else pie_chart(qs) if cht in ("p", "p3", "pc") else None
            return (200, "image/png", img) if img else (400, "text/html", "<html><body>Bad chart request</body></html>")
        if path == "/ajax/services/language/translate":
            return 200, "text/javascript; charset=utf-8", json.dumps(translate(qs), ensure_ascii=False)
        wx = {"/auto/wui/geo/ForecastXML/index.xml": forecast, "/auto/wui/geo/WXCurrentObXML/index.xml": observation,
              "/auto/wui/geo/AlertsXML/index.xml": alerts, "/auto/wui/geo/GeoLookupXML/index.xml": geolookup}
        if path in wx:
            return 200, XML, wx[path](qs)
        if path.startswith("/i/c/") and path.count("/") == 4:
            img = icon_gif(path.split("/")[3], path.split("/")[4].lower())
            return (200, "image/gif", img) if img else (404, "text/html", "<html><body>Not Found</body></html>")
        if path == "/xml.gp":
            return 200, XML, geoplugin(qs)
        if path == "/get_xml.php":
            return 200, "text/xml; charset=ISO-8859-1", hostip(qs)
    return 404, "text/html", "<html><body>Not Found</body></html>"


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        url = urlsplit(self.path)
        host = url.netloc if url.scheme else self.headers.get("Host", "")
        qs = parse_qs(url.query, keep_blank_values=True)
        try:
            status, ctype, body = route(host, url.path, qs)
        except Exception as ex:   # a bug here must not hang the client
            status, ctype, body = 500, "text/plain", "stand-in error: %r" % ex
        if isinstance(body, str):
            body = body.encode("latin-1" if "ISO-8859-1" in ctype else "utf-8", "xmlcharrefreplace")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        if VERBOSE:
            super().log_message(*args)


VERBOSE = False


def main():
    global VERBOSE
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument("--port", type=int, default=0)
    ap.add_argument("--verbose", action="store_true", help="log each request to stderr")
    args = ap.parse_args()
    VERBOSE = args.verbose
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    print("webapi stand-in on http://127.0.0.1:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
