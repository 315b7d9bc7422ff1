# Stand-in printer, web side: a plain local replacement for a networked printer's HTTP/HTTPS web
# API ("phoenix"), its web browser API (/rws/sop/webbrowsernx: shortcuts, settings) and its raw port 9100 (PJL), as
# its state in the shared state object (stubs/printer/state.py) so that what is applied can be
# read back and a password that is set is then required. Python 3.11 standard library only;
# the HTTPS certificate is made at start with the openssl command-line tool.
import base64
import datetime
import hashlib
import io
import json
import os
import socketserver
import ssl
import subprocess
import tempfile
import threading
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

# MIB keys that the code writes through the web API with a meaning beyond storing the value.
PASSWORD_OID = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.2.1.0"
REBOOT_OID = "1.3.6.1.4.1.1240.2.3.4.2.3.0"
REBOOT_VALUE = 21930
CERT_ENTRY_MAX = 5
# The web browser's API (shortcuts, settings) and the settings it takes by POST.
BROWSER = "/rws/sop/webbrowsernx"
BROWSER_SETTINGS = ["initialPage", "savePassword", "saveFormData", "saveCookie", "storeApplicationCache",
                    "restrictUsageforUsers", "checkSSLError"]
# The custom UI data's SNMP objects (BusinessLogic/CustomUiDeploy): ready, write lock state (0/1),
# lock on and lock off (both set with the write-lock password).
UI_READY, UI_LOCK = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.2.0", "1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0"
# The SNMP password check (SnmpApplication.ValidatePasswordAsync): method 0 (plain text, set to
# PW_CHECK), account lock state (0: not locked).
PW_METHOD, PW_LOCKED = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.1.0", "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.4.0"
PW_CHECK = "1.3.6.1.4.1.2435.2.4.3.1240.1.6.0"
UI_LOCK_ON, UI_LOCK_OFF = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.4.0", "1.3.6.1.4.1.2435.2.4.3.2435.5.55.5.0"
# What discovery reads (001 MibUtil): custom UI support (CustomUiSupportInformation) and Light
# Solution support (LightSolutionVersion), 1 = supported.
UI_SUPPORT, LS_SUPPORT = "1.3.6.1.4.1.2435.2.4.3.2435.5.900.16.0", "1.3.6.1.4.1.2435.2.4.3.2435.5.900.68.0"
# The device password object (SnmpApplication: a set changes the password), the network reset
# (set to 23205: the network settings go back to their defaults and the printer restarts) and the
# firmware list the update check reads (index 1, 2, ... "KEY=value" until a value without "=").
PW_SET, NETWORK_RESET = "1.3.6.1.4.1.2435.2.4.3.1240.1.7.0", "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.4.1.4.0"
FIRMWARE_LIST = "1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2.%d"
# The XML namespace of the capability document's parts, as the code's model names it.
BDI = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords"


def _panel_slots():
    """The panel's empty solution menu entries and home-screen shortcuts, as a device holds them."""
    menu = [{"menu_id": i, "display_name": "", "application_id": "", "url": ""} for i in range(1, 5)]
    shortcuts = [{"name": "", "app_setting": {"app_type": "none", "app_type_option": {"app": {"kind": "copy"},
                                                                                   "solution": {"app": "menu1"}}}}
                 for _ in range(4)]
    return {"administrator": {"solutions": {"solutions_application_entry": {"menu": menu}}},
            "display": {"shortcuts": shortcuts}}


def _defaults(state):
    """Adds the web side's fields to the shared state when its owner has not."""
    for name, value in (("password", "initpass"), ("model", "Brother MFC-STANDIN"), ("serial", "E00000001"),
                        ("mib", {}), ("settings", _panel_slots()), ("pjl", {}), ("certs", []), ("jobs", []),
                        ("reboots", 0), ("sessions", {}), ("dpk_status", 0),
                        ("shortcuts", []), ("browser", {}), ("filters", {})):
        if not hasattr(state, name):
            setattr(state, name, value)
    if not hasattr(state, "lock"):
        state.lock = threading.RLock()
    state.pjl.setdefault("PASSWORD", "0")
    state.mib.setdefault(UI_READY, 1)
    state.mib.setdefault(UI_SUPPORT, 1)
    state.mib.setdefault(LS_SUPPORT, 1)
    state.mib.setdefault(PW_METHOD, 0)
    # Light Solution (LightSolutionMib): validation id, activation version/enable/model name,
    # solution switch status and capability, PJL challenge key.
    for oid, value in (("1.3.6.1.4.1.2435.2.4.3.2435.5.100.12.0", "VID" + state.serial),
                       ("1.3.6.1.4.1.2435.2.4.3.2435.5.102.1.0", "1"), ("1.3.6.1.4.1.2435.2.4.3.2435.5.102.2.0", "1"),
                       ("1.3.6.1.4.1.2435.2.4.3.2435.5.102.3.0", state.model),
                       ("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.82.4.0", "0000000000"),
                       ("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.82.5.0", "FFFFFFFFFF"),
                       ("1.3.6.1.4.1.2435.2.4.3.2435.5.100.11.0", "0123456789ABCDEF")):
        state.mib.setdefault(oid, value)
    state.mib.setdefault(PW_LOCKED, 0)
    state.mib.setdefault(UI_LOCK, 0)
    state.on_set = lambda oid, value: snmp_set(state, oid, value)
    state.pjl.setdefault("COPIES", "1")
    for i, entry in enumerate(('MODEL="%s"' % state.model, 'SPEC="0001"', 'FIRMID="MAIN"',
                               'FIRMVER="%s"' % (state.firmware or "1.00"), ""), 1):
        state.mib.setdefault(FIRMWARE_LIST % i, entry)


def firmware_job(state, data):
    """A firmware file that names its version (FIRMVER="x", as the firmware list does) is installed:
    the firmware list and the firmware object then report that version."""
    found = data.split(b'FIRMVER="', 1)[1].split(b'"', 1)[0].decode() if b'FIRMVER="' in (data or b"") else None
    if found:
        state.firmware = found
        state.mib[FIRMWARE_LIST % 4] = 'FIRMVER="%s"' % found


def pjlf_answer(state, text):
    """A PJL/PCL filter request (begin_header{data=..,name="..",command=..}end_header, then the
    filter): a write keeps the filter under its name, a read lists the names kept for its data;
    the answer ends as PJL answers do."""
    header = text[len("begin_header{"):text.find("}end_header")]
    fields = dict(f.split("=", 1) for f in header.split(",") if "=" in f)
    filters = state.filters.setdefault(fields.get("data"), {})
    if fields.get("command") == "write":
        filters[fields.get("name", "").strip('"')] = text[text.find("}end_header") + len("}end_header"):]
    reply = "begin_header{%s,status=0x00000000}end_header" % header
    if fields.get("command") == "read":
        reply += "\r\nbegin_data{%s}end_data" % "\r\n".join(sorted(filters))
    return reply + "\x0c"


def pjl_answer(state, data):
    """Runs the @PJL lines of a job (or a filter request) and returns what the printer writes back
    (may be empty)."""
    out = []
    text = data.decode("latin-1", "replace")
    if text.startswith("begin_header{"):
        return pjlf_answer(state, text).encode("latin-1", "replace")
    for raw in text.replace("\x1b%-12345X", "\n").splitlines():
        line = raw.strip()
        if not line.upper().startswith("@PJL"):
            continue
        words = line[4:].strip()
        verb, _, rest = words.partition(" ")
        verb = verb.upper()
        rest = rest.strip()
        if verb in ("SET", "DEFAULT") and "=" in rest:
            key, _, value = rest.partition("=")
            state.pjl[key.strip().upper()] = value.strip().strip('"')
        elif verb in ("INQUIRE", "DINQUIRE"):
            key = rest.upper()
            value = state.pjl.get(key)
            out.append("@PJL %s %s\r\n%s\r\n\x0c" % (verb, key, value if value is not None else "?"))
        elif verb == "INFO":
            what = rest.upper()
            if what == "ID":
                out.append('@PJL INFO ID\r\n"%s"\r\n\x0c' % state.model)
            elif what == "CONFIG" or what == "VARIABLES":
                body = "".join("%s=%s\r\n" % kv for kv in sorted(state.pjl.items()))
                out.append("@PJL INFO %s\r\n%s\x0c" % (what, body))
            elif what == "STATUS":
                out.append("@PJL INFO STATUS\r\nCODE=10001\r\nDISPLAY=\"READY\"\r\nONLINE=TRUE\r\n\x0c")
        elif verb == "RESET":
            # the code's reboot command: the printer restarts, its sessions end
            state.reboots += 1
            state.sessions.clear()
        elif verb == "ECHO":
            out.append("@PJL ECHO %s\r\n\x0c" % rest)
    return "".join(out).encode("latin-1", "replace")


def snmp_set(state, oid, value):
    """An SNMP set with an effect beyond storing the value: its error status (0 when done), or
    None when the OID is an ordinary one. Such values are not stored."""
    if oid == PW_CHECK:
        return 0 if value == state.password else 10  # wrongValue
    if oid == PW_SET:
        state.password = value if isinstance(value, str) else value.decode("latin-1")
        return 0
    if oid == NETWORK_RESET and value == 23205:
        mac = state.mac.replace(":", "")
        for key, default in (("1.3.6.1.2.1.1.5.0", "BRN" + mac[-6:]), ("1.3.6.1.2.1.1.6.0", ""),
                             ("1.3.6.1.2.1.1.4.0", ""), ("1.3.6.1.4.1.1240.2.3.4.5.2.6.0", 1)):
            state.mib[key] = default
        state.reboots += 1
        state.sessions.clear()
        return 0
    if oid == UI_LOCK_ON:
        state.ui_lock_password = value
        state.mib[UI_LOCK] = 1
    elif oid == UI_LOCK_OFF:
        if value != getattr(state, "ui_lock_password", None):
            return 3  # badValue: the write-lock password does not match
        state.mib[UI_LOCK] = 0
    elif oid == REBOOT_OID and value == REBOOT_VALUE:
        state.reboots += 1
        state.sessions.clear()
    else:
        return None
    return 0


def _openssl(*args, data=None):
    return subprocess.run(["openssl", *args], input=data, capture_output=True, check=True).stdout


def _make_cert(common_name, days=365):
    with tempfile.TemporaryDirectory() as tmp:
        key, crt = os.path.join(tmp, "k.pem"), os.path.join(tmp, "c.pem")
        _openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", crt,
                 "-days", str(days), "-subj", "/CN=" + common_name)
        with open(crt) as f:
            return f.read()


def _cert_facts(pem):
    out = _openssl("x509", "-noout", "-subject", "-enddate", "-nameopt", "RFC2253",
                   data=pem.encode()).decode()
    facts = dict(line.split("=", 1) for line in out.splitlines() if "=" in line)
    cn = facts.get("subject", "")
    cn = cn.split("CN=", 1)[1].split(",")[0] if "CN=" in cn else cn
    expire = datetime.datetime.strptime(facts.get("notAfter", ""), "%b %d %H:%M:%S %Y %Z")
    return cn, expire.strftime("%Y-%m-%dT%H:%M:%SZ")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    state = None

    def log_message(self, fmt, *args):
        pass

    # --- plumbing ---------------------------------------------------------------------------
    def _send(self, code, body=b"", ctype="application/json"):
        if isinstance(body, str):
            body = body.encode("utf-8")
        elif isinstance(body, (dict, list)):
            body = json.dumps(body).encode("utf-8")
        self.send_response(code)
        if code == 401:
            self.send_header("WWW-Authenticate", 'Basic realm="printer"')
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)
        self.close_connection = True

    def _body(self):
        n = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(n) if n else b""

    def _authorized(self):
        """Basic credentials of the user "admin" must carry the current password."""
        if not self.state.password:
            return True
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("Basic "):
            return False
        try:
            user, _, pw = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
        except ValueError:
            return False
        return user == "admin" and pw == self.state.password

    def do_GET(self):
        self._route("GET")

    def do_POST(self):
        self._route("POST")

    def do_PUT(self):
        self._route("PUT")

    def do_DELETE(self):
        self._route("DELETE")

    def _route(self, verb):
        url = urlparse(self.path)
        path = url.path.rstrip("/")
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        body = self._body()
        method = self.headers.get("X-HTTP-Method-Override") or verb
        state = self.state
        if path == "/phoenix/capabilities":
            return self._capabilities()
        if path == "/phoenix/init_admin" and verb == "POST":
            return self._init_admin(body)
        if not path.startswith("/phoenix/") and not path.startswith(BROWSER):
            return self._send(404, {"error": "not found"})
        if not self._authorized():
            return self._send(401, {"error": "unauthorized"})
        if path.startswith(BROWSER):
            with state.lock:
                return self._browser(path[len(BROWSER):], method, query, body)
        with state.lock:
            name = path[len("/phoenix/"):]
            if name == "device_info":
                return self._device_info(query)
            if name == "mib":
                return self._mib(body)
            if name == "session":
                return self._session(verb, query)
            if name == "dpk/setting":
                return self._dpk_setting(verb, method, query, body)
            if name == "dpk/status":
                if query.get("session_id") not in state.sessions:
                    return self._send(403, {"error": "no session"})
                return self._send(200, {"status": "done", "code": state.dpk_status})
            if name == "pjl":
                state.jobs.append(body)
                answer = pjl_answer(state, body)
                return self._send(200, {"response": {"status": "done", "body": list(answer)}})
            if name == "firmware":
                state.jobs.append(body)
                firmware_job(state, body)
                return self._send(200, {"response": {"status": "done"}})
            if name == "send":
                state.jobs.append(body)
                return self._send(200, {"status": 0, "body": base64.b64encode(pjl_answer(state, body)).decode()})
            if name.startswith("pki/certjob/"):
                return self._certjob(name[len("pki/certjob/"):], query, body)
            if name == "userdata/getinfo":
                return self._send(200, {"userdata": [], "userdata_memory_size": 0})
            if name.startswith("mup/"):
                return self._mup(name[len("mup/"):], verb, query, body)
            if name == "command":
                return self._send(200, {"status": 0})
        return self._send(404, {"error": "not found"})

    # --- pages -------------------------------------------------------------------------------
    def _browser(self, name, method, query, body):
        """The web browser's shortcuts and settings (Ralvirix deployment, 005)."""
        state = self.state
        if name == "/shortcuts" and method == "GET":
            url = query.get("url")
            return self._send(200, {"shortcuts": [s for s in state.shortcuts if url is None or s.get("url") == url]})
        if name == "/settings/capability":
            return self._send(200, {"method": query.get("method", "GET"), "settings": BROWSER_SETTINGS})
        try:
            data = json.loads(body or b"{}")
        except ValueError:
            return self._send(400, {"error": "bad json"})
        if name == "/shortcuts" and method == "POST":
            if not data.get("name") or "url" not in data:
                return self._send(400, {"error": "name and url are required"})
            state.shortcuts[:] = [s for s in state.shortcuts if s.get("name") != data["name"]] + [data]
            return self._send(200, {})
        if name == "/shortcuts" and method == "DELETE":
            kept = [s for s in state.shortcuts if s.get("name") != data.get("name")]
            if len(kept) == len(state.shortcuts):
                return self._send(404, {"error": "no such shortcut"})
            state.shortcuts[:] = kept
            return self._send(200, {})
        if name == "/settings" and method == "POST":
            unknown = [k for k in data if k not in BROWSER_SETTINGS]
            if unknown:
                return self._send(400, {"error": "unknown settings: " + ", ".join(unknown)})
            state.browser.update(data)
            return self._send(200, {})
        if name == "/settings" and method == "GET":
            return self._send(200, state.browser)
        return self._send(404, {"error": "not found"})

    def _capabilities(self):
        """The capability document: its General part names the web-API functions offered."""
        xml = ('<?xml version="1.0" encoding="UTF-8"?>\n'
               '<MfpCapabilities xmlns="%s"><General>'
               '<DPK/><DataPort/><Action/><PJL/><Firmware/>'
               '</General></MfpCapabilities>') % BDI
        return self._send(200, xml, "text/xml")

    def _init_admin(self, body):
        try:
            req = json.loads(body or b"{}")
        except ValueError:
            return self._send(400, {"status": 2})
        with self.state.lock:
            if self.state.password not in ("", "initpass"):
                return self._send(403, {"status": 7})
            self.state.password = req.get("password", "")
        return self._send(200, {"status": 0})

    def _device_info(self, query):
        st = self.state
        if query.get("src") == "cert":
            info = [{"id": c["id"], "common_name": c["common_name"], "expire_date": c["expire_date"]}
                    for c in st.certs]
            return self._send(200, {"entry_num": len(info), "entry_max": CERT_ENTRY_MAX, "cert_info": info})
        return self._send(200, {"model": st.model, "serial": st.serial})

    def _mib(self, body):
        st = self.state
        try:
            items = json.loads(body)["request"]
        except (ValueError, KeyError, TypeError):
            return self._send(500, {"error": "bad request"})
        results, reboot, new_password = [], False, None
        for item in items:
            key = item.get("key")
            value = next((item[k] for k in ("int_value", "string_value", "hex_value") if k in item), None)
            if key is None or value is None:
                results.append({"key": key, "status": "InvalidArgument"})
                continue
            if key == PASSWORD_OID:
                new_password = str(value)
            elif key == REBOOT_OID:
                if value != REBOOT_VALUE:
                    results.append({"key": key, "status": "InvalidArgument"})
                    continue
                reboot = True
            else:
                st.mib[key] = value
            results.append({"key": key, "status": "Success"})
        if new_password is not None:
            st.password = new_password
        if reboot:
            st.reboots += 1
        return self._send(200, {"response": results})

    def _session(self, verb, query):
        st = self.state
        if verb == "DELETE":
            st.sessions.pop(query.get("session_id"), None)
            return self._send(200, {"status": 0})
        sid = str(len(st.sessions) + 1 + st.reboots * 1000)
        while sid in st.sessions:
            sid = str(int(sid) + 1)
        st.sessions[sid] = True
        return self._send(200, {"session_id": int(sid)})

    def _mup(self, what, verb, query, body):
        """Cloud registration: an approval token, the registration under it, its job, deletes.
        GET registration answers the registration state (0 unregistered, 4 registered) and the
        error of the last registration; a job whose content is not a JSON object fails (-8)."""
        st = self.state
        mup = st.__dict__.setdefault("mup", {})
        if what == "registration" and verb == "GET":
            return self._send(200, {"status": st.__dict__.get("mup_status", 0),
                                    "error_code": st.__dict__.get("mup_error", 0)})
        if what == "approval_token" and verb == "POST":
            mup["approval"] = "A%d" % (len(st.jobs) + 1)
            return self._send(200, {"error_code": 0, "approval_token": mup["approval"]})
        if query.get("approval_token") != mup.get("approval"):
            return self._send(403, {"error": "unknown approval token"})
        if what == "approval_token" and verb == "DELETE":
            mup.clear()
            return self._send(200, {})
        if what == "registration" and verb == "PUT":
            if "auth" in mup:
                return self._send(200, {"error_code": -1})
            mup["auth"], mup["content"] = "T" + mup["approval"], body
            return self._send(200, {"error_code": 0, "auth_token": mup["auth"]})
        if what == "job" and query.get("auth_token") == mup.get("auth"):
            if verb == "DELETE":
                mup.pop("auth", None)
                return self._send(200, {})
            try:
                ok = isinstance(json.loads(mup["content"]), dict)
            except ValueError:
                ok = False
            st.mup_status, st.mup_error = (4, 0) if ok else (0, 8)
            return self._send(200, {"status": 0 if ok else -8, "error_code": 2})
        return self._send(404, {"error": "not found"})

    def _settings_json(self, keys=None):
        st = self.state
        values = {k: v for k, v in st.settings.items() if not keys or k in keys}
        return {"attributes": {"software_id": "pns_firmware", "model": st.model}, "settings": values}

    def _dpk_setting(self, verb, method, query, body):
        st = self.state
        if query.get("session_id") not in st.sessions:
            return self._send(403, {"error": "no session"})
        ctype = (self.headers.get("Content-Type") or "").split(";")[0].strip()
        try:
            doc = self._read_package(ctype, body, st.password) if body else {}
        except subprocess.CalledProcessError:
            st.dpk_status = 5  # the .edpk does not open with the printer's password
            return self._send(500, {"code": st.dpk_status})
        except (ValueError, zipfile.BadZipFile):
            st.dpk_status = 3
            return self._send(500, {"code": st.dpk_status})
        if verb == "PUT" and method != "GET":
            attrs = doc.get("attributes") or {}
            if attrs.get("model") not in (None, "", st.model):
                st.dpk_status = 2
                return self._send(200, {"code": st.dpk_status})
            st.settings.update(doc.get("settings") or {})
            st.dpk_status = 0
            return self._send(200, {"code": 0})
        keys = list((doc.get("settings") or {}).keys())
        out = io.BytesIO()
        with zipfile.ZipFile(out, "w") as z:
            z.writestr("Setting.json", json.dumps(self._settings_json(keys)))
        return self._send(200, out.getvalue(), "application/zip")

    @staticmethod
    def _read_package(ctype, body, password):
        if ctype == "application/octet-stream":
            # An encrypted package (.edpk): AES-256-CBC keyed by the SHA-256 of the printer's
            # password, with the fixed IV of the code's FilePackager.
            key = hashlib.sha256(password.encode("utf-8")).hexdigest()
            body = _openssl("enc", "-d", "-aes-256-cbc", "-K", key, "-iv", b"95C03FD5-5C21-4C".hex(), data=body)
        if ctype == "application/zip" or body[:2] == b"PK":
            with zipfile.ZipFile(io.BytesIO(body)) as z:
                name = next(n for n in z.namelist() if n.lower().endswith(".json"))
                return json.loads(z.read(name))
        return json.loads(body.decode("utf-8-sig"))

    def _certjob(self, job, query, body):
        st = self.state
        if job == "device_cert/content":
            idx = int(query.get("entry_idx", "0"))
            cert = next((c for c in st.certs if c["id"] == idx), None)
            if cert is None:
                return self._send(200, {"status": 12})
            return self._send(200, {"status": 0, "body": cert["pem"]})
        try:
            req = json.loads(body)
        except ValueError:
            return self._send(200, {"status": 2})
        free = [i for i in range(1, CERT_ENTRY_MAX + 1) if i not in {c["id"] for c in st.certs}]
        if job == "create_csr":
            cn = str(req.get("common_name", ""))
            csr = _openssl("req", "-new", "-newkey", "rsa:2048", "-nodes", "-keyout", os.devnull,
                           "-subj", "/CN=" + (cn or "printer")).decode()
            return self._send(200, {"status": 0, "body": csr})
        if job in ("create_self_signed_cert", "install_cert"):
            if job == "install_cert":
                pem = str(req.get("body", ""))
                try:
                    cn, expire = _cert_facts(pem)
                except subprocess.CalledProcessError:
                    return self._send(200, {"status": 5})
            else:
                cn = str(req.get("common_name", ""))
                pem = _make_cert(cn or "printer")
                expire = str(req.get("valid_date", ""))
            # A certificate of the same common name is replaced (renewed) in its entry.
            same = next((c for c in st.certs if c["common_name"] == cn), None)
            if same is None and not free:
                return self._send(200, {"status": 9})
            if same is not None:
                st.certs.remove(same)
            idx = same["id"] if same is not None else free[0]
            st.certs.append({"id": idx, "common_name": cn, "expire_date": expire, "pem": pem})
            return self._send(200, {"status": 0, "id": idx})
        return self._send(404, {"status": 6})


class Port9100(socketserver.BaseRequestHandler):
    state = None

    def handle(self):
        sock = self.request
        sock.settimeout(2.0)
        data = b""
        try:
            while True:
                chunk = sock.recv(65536)
                if not chunk:
                    break
                data += chunk
                # A job ends with the universal exit language; answer without waiting for close.
                if data.rstrip().endswith(b"\x1b%-12345X") and data.count(b"\x1b%-12345X") >= 2:
                    break
        except OSError:
            pass
        with self.state.lock:
            self.state.jobs.append(data)
            firmware_job(self.state, data)
            answer = pjl_answer(self.state, data)
        if answer:
            try:
                sock.sendall(answer)
            except OSError:
                pass


class _TcpServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def _self_signed(host):
    folder = tempfile.mkdtemp(prefix="standin-printer-")
    crt, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    _openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", crt,
             "-days", "3650", "-subj", "/CN=" + host)
    return crt, key


def start(state, host="127.0.0.1", http_port=80, https_port=443, raw_port=9100):
    """Starts HTTP, HTTPS and port 9100 on host in daemon threads; returns the servers."""
    _defaults(state)
    handler = type("BoundHandler", (Handler,), {"state": state})
    raw = type("BoundPort9100", (Port9100,), {"state": state})
    http = ThreadingHTTPServer((host, http_port), handler)
    https = ThreadingHTTPServer((host, https_port), handler)
    crt, key = _self_signed(host)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(crt, key)
    https.socket = ctx.wrap_socket(https.socket, server_side=True)
    tcp = _TcpServer((host, raw_port), raw)
    servers = [http, https, tcp]
    for server in servers:
        server.daemon_threads = True
        threading.Thread(target=server.serve_forever, daemon=True).start()
    return servers
