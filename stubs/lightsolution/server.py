# Stand-in Light Solution activation server: a plain local replacement for the maker's activation
# server that 002's LightSolution code (Control/LightSolution/Server/ServerConnect) posts to. The
# code reaches it through app.config <appSettings> "RootPath" (e.g. http://127.0.0.1:18474/activationtool/).
# It refuses every license code and license file, and reports no function active on any device.
# Python 3 standard library only.
#
#   python3 stubs/lightsolution/server.py [--host 127.0.0.1] [--port 18474]
import argparse
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        pass

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
        path = self.path.split("?")[0].split("/activationtool/", 1)[-1].lstrip("/")
        reply = {"status": 7, "message": "invalid code"}
        if path == "devices/status":
            reply = {"status": 0, "devices": [{"activationId": d.get("activationId"), "tempId": "T" + d.get("activationId"), "message": "", "commandIds": []}
                                              for d in body.get("devices") or [] if d.get("activationId")]}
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
    ThreadingHTTPServer((args.host, args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
