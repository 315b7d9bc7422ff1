# Stand-in Light Solution activation server: a plain local replacement for the maker's activation
# server that 002's LightSolution code (Control/LightSolution/Server/ServerConnect) posts to. The
# code reaches it through app.config <appSettings> "RootPath" (e.g. http://127.0.0.1:18474/activationtool/).
# It keeps, in memory, the functions each device (by its validation id) has activated; a license
# code of 20 digits that is in VALID_CODES activates its function. Python 3 standard library only.
#
#   python3 stubs/lightsolution/server.py [--host 127.0.0.1] [--port 18474]
import argparse
import base64
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

VALID_CODES = {"12345678901234567890": "SecurePrintPlus"}
ACTIVATED = {}  # validation id -> list of functions
TEMP = {}  # temp id -> validation id


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        pass

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
        path = self.path.split("?")[0].split("/activationtool/", 1)[-1]
        devices = body.get("devices") or []
        codes = [c.replace("-", "") for c in body.get("activateCds") or []]
        if body.get("activateCdsFile"):
            codes = [c.strip().replace("-", "") for c in body["activateCdsFile"].splitlines() if c.strip()]
        reply = {"status": 0}
        if path == "devices/status":
            out = []
            for d in devices:
                vid = d.get("activationId") or TEMP.get(d.get("tempId"), "")
                if vid:
                    TEMP["T" + vid] = vid
                    out.append({"activationId": vid, "tempId": "T" + vid, "message": ",".join(ACTIVATED.get(vid, [])), "commandIds": []})
            reply["devices"] = out
        elif path in ("activate/check", "activate/decide"):
            bad = [c for c in codes if c not in VALID_CODES]
            if bad or not codes:
                reply = {"status": 7, "message": "invalid code: " + ",".join(bad)}
            elif path == "activate/decide":
                reply["devices"] = [{"tempId": d.get("tempId"), "commandIds": ["C" + c for c in codes]} for d in devices]
        elif path == "devices/command":
            out = []
            for d in devices:
                code = (d.get("commandId") or "")[1:]
                pjl = "\x1b%%-12345X@PJL SET LSACTIVATE=\"%s\"\r\n\x1b%%-12345X" % VALID_CODES.get(code, "")
                out.append({"tempId": d.get("tempId"), "updatePjlFile": base64.b64encode(pjl.encode()).decode()})
                vid = TEMP.get(d.get("tempId"))
                if vid and code in VALID_CODES:
                    self.server.pending.setdefault(vid, set()).add(VALID_CODES[code])
            reply["devices"] = out
        elif path == "devices/finish":
            out = []
            for d in devices:
                vid = TEMP.get(d.get("tempId"))
                funcs = ACTIVATED.setdefault(vid, [])
                funcs.extend(f for f in sorted(self.server.pending.pop(vid, set())) if f not in funcs)
                out.append({"tempId": d.get("tempId"), "reboot": False})
            reply["devices"] = out
        data = json.dumps(reply).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description="Stand-in Light Solution activation server")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=18474)
    args = parser.parse_args()
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    server.pending = {}
    server.serve_forever()


if __name__ == "__main__":
    main()
