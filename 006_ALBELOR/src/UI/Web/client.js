// ALBELOR web UI: the browser side of a session. HTMLAdapter serves this file as "aclclient" with the
// placeholders filled in. It starts the app ("runapp"), sends the user's actions as HttpAction lines
// ("name=click&id=.2.1&x=.."; CRLF between lines) with "call.<callid>.<messages seen>" or over the
// websocket, waits for the server's news with "poll" or the websocket, pings, and applies every
// message the server sends (see apply()).
(function () {
"use strict";
var ROOTURL = __ROOTURL__;
var EMBEDDIVID = __EMBEDDIVID__;
var STANDALONE = __STANDALONE__;
var ENABLEWEBSOCKET = __ENABLEWEBSOCKET__;
var LANGUAGE = __LANGUAGE__;
var MACHINEID = __MACHINEID__;
var NS = "__ACLCLIENTNAMESPACE__";
var COMMANDTIMEOUT = __COMMANDTIMEOUT__;

// class names of React.DOM.DefaultStyles (registered with their namespace prefix)
var STYLEPREFIX = "ALBELOR-UI-React_DOM-DefaultStyles_";
var DRAGOVERCLASS = STYLEPREFIX + "drag-over";
// Windows Forms Keys modifier bits, as the server reads "keycode"
var SHIFT = 0x10000, CONTROL = 0x20000, ALT = 0x40000;
// MouseButtonStates, as the server reads "but": the browser's "buttons" bit mask
var BUTTONBITS = [1, 4, 2];

var vars = { version: "0" };
var queue = [];
var callId = 0;
var messageCount = 0;
var inFlight = false;
var pullWanted = false;
var terminated = false;
var started = false;
var ws = null;
var wsOpen = false;
var polling = false;
var quitPoll = false;
var pollTimeout = 60;
var pingInterval = 45;
var pingTimer = null;
var commandTimeout = COMMANDTIMEOUT;
var busyTimer = null;
var rootDiv = null;
var keyFilters = {};
var focusVersion = 0;
var uploadId = 0;
var ownHash = null;
var dragTarget = null;
var lastWheel = 0;
var resizeTimer = null;
var touchStart = null;
var touchMoves = 0;

function byId(id) { return document.getElementById(id); }

function log(msg) {
    if (vars.debug === "true") {
        var t = byId(NS + "trace");
        if (t) {
            t.style.display = "block";
            var line = document.createElement("div");
            line.textContent = msg;
            t.appendChild(line);
        }
    }
    if (window.console) console.log("aclclient: " + msg);
}

function traceclear() {
    var t = byId(NS + "trace");
    if (t) { t.innerHTML = ""; t.style.display = "none"; }
}

// ---- paths: "" is the root div, every level adds "." and the index among the element children
// (index 0 as an empty segment), as HTMLElement.Path writes them

function byPath(path) {
    var el = rootDiv;
    if (path === null || path === undefined || !el) return null;
    var parts = String(path).split(".");
    for (var i = 1; i < parts.length && el; i++)
        el = el.children[parts[i] === "" ? 0 : parseInt(parts[i], 10)];
    return el || null;
}

function pathOf(el) {
    var path = "";
    while (el && el !== rootDiv) {
        var parent = el.parentElement;
        if (!parent) return null;
        var idx = Array.prototype.indexOf.call(parent.children, el);
        path = "." + (idx > 0 ? idx : "") + path;
        el = parent;
    }
    return el === rootDiv ? path : null;
}

function inRoot(el) { return rootDiv && el && el !== rootDiv && rootDiv.contains(el); }

function resolveUrl(url) {
    try { return new URL(url, ROOTURL).href; } catch (e) { return url; }
}

// ---- sending actions

function encodeAction(a) {
    var parts = [];
    for (var k in a)
        if (a[k] !== undefined && a[k] !== null)
            parts.push(k + "=" + encodeURIComponent(String(a[k])));
    return parts.join("&");
}

function send(a) {
    if (terminated) return;
    a.v = vars.version;
    queue.push(encodeAction(a));
    flush();
}

function pull() {
    if (wsOpen) { ws.send(""); return; }
    pullWanted = true;
    flush();
}

function flush() {
    if (terminated) return;
    if (wsOpen) {
        if (queue.length) ws.send(queue.splice(0).join("\r\n"));
        return;
    }
    if (inFlight || (!queue.length && !pullWanted)) return;
    pullWanted = false;
    call(++callId, queue.splice(0).join("\r\n"), 0);
}

// sync: wait for the answer (only the first call: the page counts as loaded once the app is in it)
function request(method, url, body, done, failed, timeout, sync) {
    var xhr = new XMLHttpRequest();
    xhr.open(method, url, !sync);
    if (timeout && !sync) xhr.timeout = timeout;
    var loaded = function () {
        if (xhr.status >= 200 && xhr.status < 300) done(xhr.responseText);
        else if (failed) failed(xhr.status);
    };
    if (!sync) {
        xhr.onload = loaded;
        xhr.onerror = xhr.ontimeout = function () { if (failed) failed(0); };
    }
    if (body !== null && body !== undefined && typeof body === "string")
        xhr.setRequestHeader("Content-Type", "text/plain; charset=utf-8");
    if (!sync) {
        xhr.send(body);
        return;
    }
    try {
        xhr.send(body);
    } catch (e) {
        if (failed) failed(0);
        return;
    }
    loaded();
}

function call(id, body, tries) {
    inFlight = true;
    if (commandTimeout > 0 && !busyTimer)
        busyTimer = setTimeout(function () { document.documentElement.style.cursor = "wait"; }, commandTimeout);
    // a retry keeps the call id: the server then answers with what it answered before
    request("POST", ROOTURL + "call." + id + "." + messageCount, body, function (text) {
        inFlight = false;
        clearTimeout(busyTimer); busyTimer = null;
        document.documentElement.style.cursor = "";
        handle(text);
        // the first call made the session: now the server can reach it
        if (id === 1 && !openWebSocket()) startPoll();
        flush();
    }, function (status) {
        if (terminated) return;
        log("call " + id + " failed (" + status + ")");
        setTimeout(function () { call(id, body, tries + 1); }, Math.min(5000, 500 * (tries + 1)));
    }, 0, id === 1 && tries === 0);
}

function startPoll() {
    if (polling || terminated || wsOpen || quitPoll) return;
    polling = true;
    request("GET", ROOTURL + "poll", null, function (text) {
        polling = false;
        handle(text);
        if (!wsOpen) startPoll();
    }, function () {
        polling = false;
        if (!terminated) setTimeout(startPoll, 2000);
    }, pollTimeout > 0 ? (pollTimeout + 5) * 1000 : 0);
}


function ping() {
    request("GET", ROOTURL + "ping", null, handle, null);
}

function setPingTimer() {
    if (pingTimer) clearInterval(pingTimer);
    if (pingInterval > 0) pingTimer = setInterval(ping, pingInterval * 1000);
}

function openWebSocket() {
    if (!ENABLEWEBSOCKET || !window.WebSocket) return false;
    try {
        ws = new WebSocket(ROOTURL.replace(/^http/, "ws") + "websocket");
    } catch (e) {
        return false;
    }
    ws.onopen = function () { wsOpen = true; flush(); };
    ws.onmessage = function (e) { handle(e.data); };
    ws.onclose = function () {
        var was = wsOpen;
        wsOpen = false;
        ws = null;
        if (terminated) return;
        if (was) log("websocket closed");
        flush();
        startPoll();
    };
    return true;
}

function stop() {
    terminated = true;
    if (pingTimer) clearInterval(pingTimer);
    if (ws) { try { ws.close(); } catch (e) { } }
}

// ---- receiving messages: "( [ {"name":..}, .. ] )"

function handle(text) {
    if (!text) return;
    var list;
    try {
        list = JSON.parse(text.replace(/^\s*\(/, "").replace(/\)\s*$/, ""));
    } catch (e) {
        log("cannot read messages: " + e + " " + text.substring(0, 200));
        return;
    }
    for (var i = 0; i < list.length; i++) {
        messageCount++;
        try {
            apply(list[i]);
        } catch (e) {
            log("error in " + list[i].name + ": " + e);
            reportError("error in message " + list[i].name + ": " + e);
        }
    }
    afterUpdate();
}

function apply(m) {
    switch (m.name) {
        case "sethtml": setHtml(m); break;
        case "updatedom": updateDom(m.ops); break;
        case "setstyle": setAttributes(byPath(m.id), { c: m.c, s: m["@"], src: m.s, d: m.d }); break;
        case "setcss": setStyleText(m.id || NS + "css", m.style); break;
        case "setfontcss": setStyleText(NS + "fontcss", m.style); break;
        case "loadstylesheet": loadStyleSheet(m.id, resolveUrl(m.url)); break;
        case "setrem": document.documentElement.style.fontSize = m.rempixel; break;
        case "setvar": setVar(m.varname, m.value); break;
        case "runjs": runJS(m.code); break;
        case "loadjs": loadJS(m.url); break;
        case "setfocusto": setFocusTo(m); break;
        case "setselection": setSelection(m); break;
        case "resetinput": resetInput(); break;
        case "gotourl": location.href = resolveUrl(m.url); break;
        case "openurl": openUrl(resolveUrl(m.url), m.file); break;
        case "getfromurl": getFromUrl(m.tid, m.url); break;
        case "sethash": ownHash = String(m.hash); location.hash = ownHash; break;
        case "history": if (m.dir === "back") history.back(); else history.forward(); break;
        case "postform": postForm(m.html); break;
        case "pull": pull(); break;
        case "pinginterval": pingInterval = +m.time; setPingTimer(); break;
        case "polltimeout": pollTimeout = +m.time; break;
        case "commandtimeout": commandTimeout = +m.time; break;
        case "keepalive": break;
        case "terminate": stop(); showAlert("The session has ended."); break;
        case "terminateandupdate": stop(); showAlert("The system is being updated."); setTimeout(function () { location.reload(); }, 10000); break;
        case "quitclient": stop(); break;
        case "quitpoll": quitPoll = true; break;
        case "ready":
        case "reload":
        case "autorefresh": stop(); location.reload(); break;
        case "systemmessage": showAlert(m.text || m.message || ""); break;
        default: log("ignored message " + m.name); break;
    }
}

function container() {
    var c = byId(EMBEDDIVID);
    if (!c) {
        c = document.createElement("div");
        c.id = EMBEDDIVID;
        document.body.appendChild(c);
    }
    return c;
}

function setHtml(m) {
    var el;
    if (m.typ === "appcontainer") {
        el = container();
        el.innerHTML = m.html;
        rootDiv = byId(NS + "root");
        return;
    }
    el = m.typ === "path" ? byPath(m.id) : byId(m.id);
    if (el) el.innerHTML = m.html;
}

// the DOMUpdate: "html" is the whole content of the root div; else ops "r" (replace the element
// with "h"), "c" (its content with "h"), "a" (attributes c, s, src, d, v)
function updateDom(u) {
    if (!u || !rootDiv) return;
    var active = document.activeElement;
    var activePath = inRoot(active) ? pathOf(active) : null;
    var selStart = null, selEnd = null;
    try { selStart = active.selectionStart; selEnd = active.selectionEnd; } catch (e) { }
    if (u.html) rootDiv.innerHTML = u.html;
    var ops = u.ops || [];
    for (var i = 0; i < ops.length; i++) {
        var op = ops[i];
        var el = byPath(op.p);
        if (!el) { log("no element at " + op.p + " for " + op.o); continue; }
        switch (op.o) {
            case "r":
                el.outerHTML = op.h;
                break;
            case "c":
                el.innerHTML = op.h;
                if (el.tagName === "TEXTAREA") el.value = el.textContent;
                break;
            case "a":
                setAttributes(el, op);
                break;
        }
    }
    if (u.pf && activePath !== null && document.activeElement !== active) {
        var again = byPath(activePath);
        if (again && again.focus) {
            again.focus({ preventScroll: true });
            if (selStart !== null && again.setSelectionRange) try { again.setSelectionRange(selStart, selEnd); } catch (e) { }
        }
    }
}

function setAttributes(el, a) {
    if (!el) return;
    if (a.c !== undefined) { if (a.c) el.setAttribute("class", a.c); else el.removeAttribute("class"); }
    if (a.s !== undefined) { if (a.s) el.setAttribute("style", a.s); else el.removeAttribute("style"); }
    if (a.src !== undefined) el.setAttribute("src", a.src || "#");
    if (a.d !== undefined) { if (a.d) el.setAttribute("drag", a.d); else { el.removeAttribute("drag"); el.removeAttribute("draggable"); } }
    if (a.v !== undefined) {
        el._aclValue = a.v;
        if (el.value !== a.v) el.value = a.v;
    }
}

// after new HTML: drag sources become draggable
function afterUpdate() {
    if (!rootDiv) return;
    var sources = rootDiv.querySelectorAll("[drag=source],[drag=activesource]");
    for (var i = 0; i < sources.length; i++) sources[i].setAttribute("draggable", "true");
}

function setStyleText(id, css) {
    var el = byId(id);
    if (!el) {
        el = document.createElement("style");
        el.id = id;
        document.head.appendChild(el);
    }
    el.textContent = css || "";
}

function loadStyleSheet(id, url) {
    var old = byId(id);
    if (old && old.getAttribute("href") === url) return;
    var link = document.createElement("link");
    link.rel = "stylesheet";
    link.type = "text/css";
    link.href = url;
    // the old sheet goes once the new one is there, so nothing flickers
    link.onload = link.onerror = function () { if (old && old.parentNode) old.parentNode.removeChild(old); };
    if (old) old.id = "";
    link.id = id;
    document.head.appendChild(link);
}

function setVar(name, value) {
    vars[name] = value;
    switch (name) {
        case "machineid": try { localStorage.setItem(NS + "machineid", value); } catch (e) { } break;
        case "appname": if (STANDALONE && value) document.title = value; break;
    }
}

function runJS(code) {
    if (code) (0, eval)(code);
}

function loadJS(url) {
    var s = document.createElement("script");
    s.src = resolveUrl(url);
    s.onload = function () { send({ name: "loadedjs", url: url }); };
    document.head.appendChild(s);
}

function focusable(el) {
    if (!el) return null;
    // a node that gives its focus to a child (data-mode="fc")
    if (el.getAttribute && el.getAttribute("data-mode") === "fc") {
        var inner = el.querySelector("input,textarea,[tabindex]");
        if (inner) return inner;
    }
    return el;
}

function setFocusTo(m) {
    var el = null;
    var scope = m.section ? byPath(m.section) : rootDiv;
    if (m.target) el = byPath(m.target);
    else if (m.style && scope) el = scope.querySelector(m.style);
    else if (scope && scope !== rootDiv) el = scope;
    el = focusable(el);
    if (!el || !el.focus) return;
    var noScroll = (parseInt(m.flags || "0", 10) & 1) !== 0;
    el.focus({ preventScroll: noScroll });
}

function setSelection(m) {
    var focusEl = byPath(m.focusNode), anchorEl = byPath(m.anchorNode);
    if (!focusEl) return;
    if (focusEl.setSelectionRange) {
        var a = +m.anchorOffset, f = +m.focusOffset;
        focusEl.focus();
        focusEl.setSelectionRange(Math.min(a, f), Math.max(a, f), f < a ? "backward" : "forward");
        return;
    }
    var sel = window.getSelection();
    var fn = focusEl.firstChild || focusEl, an = (anchorEl || focusEl).firstChild || anchorEl || focusEl;
    try { sel.setBaseAndExtent(an, +m.anchorOffset, fn, +m.focusOffset); } catch (e) { log("setselection: " + e); }
}

function resetInput() {
    // the server has taken the input back: what the user typed since counts as sent
    var fields = rootDiv ? rootDiv.querySelectorAll("input,textarea") : [];
    for (var i = 0; i < fields.length; i++) fields[i]._aclValue = fields[i].value;
}

// the url may be a page (e.g. download.N.htm, which starts the download itself): it opens in a
// window of its own
function openUrl(url, file) {
    window.open(url, "_blank");
}

function download(url, file) {
    var a = document.createElement("a");
    a.href = url;
    a.setAttribute("download", file || "");
    a.style.display = "none";
    document.body.appendChild(a);
    a.click();
    document.body.removeChild(a);
}

function getFromUrl(tid, url) {
    request("GET", resolveUrl(url), null, function (text) {
        send({ name: "responsefromurl", tid: tid, response: text });
    }, function (status) {
        send({ name: "responsefromurl", tid: tid, response: "" });
    });
}

function postForm(html) {
    var div = document.createElement("div");
    div.style.display = "none";
    div.innerHTML = html;
    document.body.appendChild(div);
    var form = div.querySelector("form");
    if (form) form.submit();
}

function showAlert(text) {
    var el = byId(NS + "alert");
    if (!el) return;
    el.textContent = text;
    el.style.display = text ? "block" : "none";
}

function reportError(msg) {
    try { request("GET", ROOTURL + "logmessage?msg=" + encodeURIComponent(msg) + "&rooturl=" + encodeURIComponent(ROOTURL), null, function () { }, null); } catch (e) { }
}

// ---- what server code calls

function ExecOnElement(path, code) {
    var el = byPath(path);
    if (!el) { log("ExecOnElement: no element at " + path); return; }
    if (typeof code === "function") code.call(el, el);
}

function AddKeyFilter(id, code) {
    keyFilters[id] = code;
}

function GetElementByPath(path) {
    return byPath(path);
}

// an <input type=file> (inside the upload's label) got files: each is sent as its own upload
function BeginFileUpload(input) {
    var path = pathOf(input.parentNode);
    var files = input.files;
    if (!files) return;
    for (var i = 0; i < files.length; i++) upload(path, input.name, files[i]);
    input.value = "";
}

function upload(path, fieldName, file) {
    var tid = ++uploadId;
    send({ name: "uploadstart", id: path, tid: tid, text: file.name });
    var data = new FormData();
    data.append(fieldName || "file", file, file.name);
    request("POST", ROOTURL + "upload?tid=" + tid + "&id=" + encodeURIComponent(path), data, function () { }, function (status) {
        log("upload of " + file.name + " failed (" + status + ")");
    });
}

// ---- events

function modifiers(e) {
    return (e.shiftKey ? SHIFT : 0) | (e.ctrlKey ? CONTROL : 0) | (e.altKey ? ALT : 0);
}

function buttons(e) {
    return e.buttons || BUTTONBITS[e.button] || 0;
}

function isTextField(el) {
    if (!el || !el.tagName) return false;
    if (el.tagName === "TEXTAREA") return true;
    return el.tagName === "INPUT" && el.type !== "file" && el.type !== "checkbox" && el.type !== "radio" && el.type !== "button";
}

function mouseAction(name, e, extra) {
    var a = { name: name, id: pathOf(e.target), x: Math.round(e.clientX), y: Math.round(e.clientY), but: buttons(e), keycode: modifiers(e) };
    if (extra) for (var k in extra) a[k] = extra[k];
    return a;
}

// text typed into a field goes to the server before any action that follows it
function sendText(el) {
    if (!isTextField(el) || !inRoot(el)) return;
    if (el._aclValue === undefined) el._aclValue = el.defaultValue;
    if (el.value === el._aclValue) return;
    el._aclValue = el.value;
    send({ name: "textchanged", id: pathOf(el), text: el.value });
}

function clickTarget(el) {
    while (el && el !== rootDiv) {
        if (el.hasAttribute && (el.hasAttribute("tabindex") || el.hasAttribute("data-url") || el.hasAttribute("data-mode")))
            return el;
        el = el.parentElement;
    }
    return null;
}

function onClick(e) {
    var t = e.target;
    if (!inRoot(t) || (t.tagName === "INPUT" && t.type === "file")) return;
    var target = clickTarget(t);
    if (!target && !isTextField(t)) return;
    var active = document.activeElement;
    if (active !== t) sendText(active);
    var extra = null;
    var content = target && target.hasAttribute("data-url") ? target : null;
    if (content) extra = { uid: Math.floor(Math.random() * 1000000000) };
    send(mouseAction("click", e, extra));
    // a content provider: its content is fetched with the click's uid
    if (content) download(ROOTURL + "data/?uid=" + extra.uid);
}

function onDblClick(e) {
    if (!inRoot(e.target) || !clickTarget(e.target)) return;
    send(mouseAction("doubleclick", e));
}

function onContextMenu(e) {
    if (!inRoot(e.target)) return;
    send(mouseAction("rightclick", e));
}

function specialKey(e, textField) {
    var k = e.keyCode;
    if (k === 13 || k === 27 || (k >= 112 && k <= 123) || k === 33 || k === 34) return true;
    if (e.ctrlKey || e.altKey) return k > 18;
    if (textField) return false;
    return k === 32 || (k >= 35 && k <= 40) || k === 46;
}

function onKeyDown(e) {
    var t = e.target;
    if (!inRoot(t)) return;
    var textField = isTextField(t);
    var filterEl = t.closest ? t.closest("[data-kf]") : null;
    var filter = filterEl ? keyFilters[filterEl.getAttribute("data-kf")] : null;
    var wanted = typeof filter === "function" ? !!filter(e) : specialKey(e, textField);
    if (!wanted) return;
    sendText(t);
    send({ name: "keydown", id: pathOf(t), keycode: e.keyCode | modifiers(e) });
    // space and enter on a clickable element are its click: the page must not scroll
    if (!textField && (e.keyCode === 32 || e.keyCode === 13)) e.preventDefault();
}

function onChange(e) {
    sendText(e.target);
}

function onInput(e) {
    var t = e.target;
    if (!inRoot(t)) return;
    // nodes that want every change (InputMode.Notify, data-mode="ns")
    var notify = t.closest ? t.closest("[data-mode=ns]") : null;
    if (notify) sendText(t);
}

function onFocusIn(e) {
    var t = e.target;
    if (!inRoot(t)) return;
    send({ name: "focus", id: pathOf(t), fv: ++focusVersion });
}

function onWheel(e) {
    if (!inRoot(e.target) || vars.ignoremousewheel === "True") return;
    var now = Date.now();
    if (now - lastWheel < 200) return;
    lastWheel = now;
    send(mouseAction("mousewheel", e, { delta: Math.round(-e.deltaY) }));
}

function onResize() {
    clearTimeout(resizeTimer);
    resizeTimer = setTimeout(function () {
        send({ name: "resize", width: window.innerWidth, height: window.innerHeight, ratio: window.devicePixelRatio || 1 });
    }, 300);
}

function touchParams(a, prefix, touches) {
    a[prefix + "count"] = touches.length;
    for (var i = 0; i < touches.length; i++) {
        a[prefix + "id" + i] = touches[i].identifier;
        a[prefix + "x" + i] = Math.round(touches[i].clientX);
        a[prefix + "y" + i] = Math.round(touches[i].clientY);
    }
}

function touchAction(name, e, touches) {
    var a = { name: name, id: pathOf(e.target), mc: touchMoves, left: 0, top: 0, width: window.innerWidth, height: window.innerHeight };
    touchParams(a, "t", touches);
    if (touchStart) touchParams(a, "s", touchStart);
    return a;
}

function onTouchStart(e) {
    if (!inRoot(e.target) || isTextField(e.target)) return;
    touchMoves = 0;
    touchStart = Array.prototype.slice.call(e.touches);
    send(touchAction("touchstart", e, e.touches));
}

function onTouchMove(e) {
    if (!touchStart || !inRoot(e.target)) return;
    touchMoves++;
    send(touchAction("touchmove", e, e.touches));
}

function onTouchEnd(e) {
    if (!touchStart || !inRoot(e.target)) return;
    send(touchAction("touchend", e, e.changedTouches));
    // a tap is turned into the click by the server: no second click from the browser
    if (touchMoves === 0 && clickTarget(e.target)) e.preventDefault();
    touchStart = null;
}

// ---- drag and drop: elements with drag="source" are dragged onto elements with drag="target"

function dragElement(el, modes) {
    while (el && el !== rootDiv) {
        if (el.getAttribute && modes.indexOf(el.getAttribute("drag")) >= 0) return el;
        el = el.parentElement;
    }
    return null;
}

function dragInfo(items) {
    var a = { name: "draginfo" };
    for (var i = 0; i < items.length; i++) {
        a["id" + i] = items[i][0];
        a["op" + i] = items[i][1];
    }
    if (items.length) send(a);
}

function setDragTarget(t) {
    if (t === dragTarget) return;
    var items = [];
    if (dragTarget) {
        dragTarget.classList.remove(DRAGOVERCLASS);
        items.push([pathOf(dragTarget), "leave"]);
    }
    dragTarget = t;
    if (t) {
        t.classList.add(DRAGOVERCLASS);
        items.push([pathOf(t), "enter"]);
    }
    dragInfo(items);
}

function onDragStart(e) {
    var source = dragElement(e.target, ["source", "activesource"]);
    if (!source || !inRoot(source)) return;
    var path = pathOf(source);
    e.dataTransfer.effectAllowed = "move";
    try { e.dataTransfer.setData("text/plain", path); } catch (x) { }
    dragInfo([[path, "start"]]);
}

function onDragOver(e) {
    if (!rootDiv) return;
    var t = inRoot(e.target) ? dragElement(e.target, ["target"]) : null;
    setDragTarget(t);
    if (t) { e.preventDefault(); e.dataTransfer.dropEffect = "move"; }
}

function onDragLeave(e) {
    if (!e.relatedTarget || !rootDiv.contains(e.relatedTarget)) setDragTarget(null);
}

function onDrop(e) {
    var t = inRoot(e.target) ? dragElement(e.target, ["target"]) : null;
    if (!t) return;
    e.preventDefault();
    t.classList.remove(DRAGOVERCLASS);
    dragTarget = null;
    send({ name: "dragdrop", id: pathOf(t) });
}

function onDragEnd(e) {
    setDragTarget(null);
    var source = dragElement(e.target, ["source", "activesource"]);
    if (source && inRoot(source)) dragInfo([[pathOf(source), "end"]]);
}

function onHashChange() {
    var hash = location.hash.replace(/^#/, "");
    if (hash === ownHash) return;
    ownHash = hash;
    var n = parseInt(hash, 10);
    if (!isNaN(n)) send({ name: "gotohash", hash: n });
}

function listen() {
    var d = document;
    d.addEventListener("click", onClick, false);
    d.addEventListener("dblclick", onDblClick, false);
    d.addEventListener("contextmenu", onContextMenu, false);
    d.addEventListener("keydown", onKeyDown, false);
    d.addEventListener("change", onChange, true);
    d.addEventListener("input", onInput, true);
    d.addEventListener("focusin", onFocusIn, false);
    d.addEventListener("wheel", onWheel, { passive: true });
    d.addEventListener("touchstart", onTouchStart, { passive: true });
    d.addEventListener("touchmove", onTouchMove, { passive: true });
    d.addEventListener("touchend", onTouchEnd, false);
    d.addEventListener("dragstart", onDragStart, false);
    d.addEventListener("dragover", onDragOver, false);
    d.addEventListener("dragleave", onDragLeave, false);
    d.addEventListener("drop", onDrop, false);
    d.addEventListener("dragend", onDragEnd, false);
    // the app's form is never posted by the browser
    d.addEventListener("submit", function (e) { e.preventDefault(); }, true);
    window.addEventListener("resize", onResize, false);
    window.addEventListener("hashchange", onHashChange, false);
    window.addEventListener("pagehide", function () {
        // the tab is left: the server ends the session now, not at the link timeout
        if (!terminated && navigator.sendBeacon)
            navigator.sendBeacon(ROOTURL + "call." + (++callId) + "." + messageCount, encodeAction({ name: "stopapp", v: vars.version }));
        terminated = true;
    }, false);
    window.addEventListener("error", function (e) { reportError("script error: " + e.message + " at " + e.filename + ":" + e.lineno); }, false);
}

function runApp() {
    if (started) return;
    started = true;
    container();
    listen();
    var machineId = MACHINEID;
    if (!machineId) try { machineId = localStorage.getItem(NS + "machineid") || ""; } catch (e) { }
    send({
        name: "runapp",
        rooturl: ROOTURL,
        parenturl: location.href,
        embeddivid: EMBEDDIVID,
        standalone: STANDALONE,
        language: LANGUAGE,
        machineid: machineId,
        width: window.innerWidth,
        height: window.innerHeight,
        ratio: window.devicePixelRatio || 1,
        supportswebsocket: !!(ENABLEWEBSOCKET && window.WebSocket)
    });
    setPingTimer();
}

window.ExecOnElement = ExecOnElement;
window.AddKeyFilter = AddKeyFilter;
window.GetElementByPath = GetElementByPath;
window.traceclear = traceclear;
window.ALBELORClient = {
    BeginFileUpload: BeginFileUpload,
    send: send,
    vars: vars
};

if (document.readyState === "loading") document.addEventListener("DOMContentLoaded", runApp, false);
else runApp();
})();
