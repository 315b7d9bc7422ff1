# Stand-in OAuth sign-in server: a plain local replacement for the sign-in service's token
# endpoint that 001's OutlookOAuthCapability posts to (<OAuthLoginUrl>/common/oauth2/v2.0/token).
# Programs reach it through app.config <appSettings> "OAuthLoginUrl" (e.g. http://127.0.0.1:18475).
# Token endpoint only: the authorization_code and refresh_token grants get fresh tokens made from
# the request; there are no accounts and no checks beyond the fields those grants send. Python 3
# standard library only.
#
#   python3 stubs/oauth/server.py [--host 127.0.0.1] [--port 18475]
import argparse
import hashlib
import itertools
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

GRANTS = {"authorization_code": "code", "refresh_token": "refresh_token"}
COUNTER = itertools.count(1)


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        pass

    def _send(self, code, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if not self.path.split("?")[0].endswith("/oauth2/v2.0/token"):
            return self._send(404, {"error": "not_found"})
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        form = {k: v[0] for k, v in parse_qs(body).items()}
        grant = form.get("grant_type")
        if grant not in GRANTS:
            return self._send(400, {"error": "unsupported_grant_type"})
        if not form.get(GRANTS[grant]) or not form.get("client_id"):
            return self._send(400, {"error": "invalid_request"})
        seed = "%s|%s|%s|%d" % (form["client_id"], grant, form[GRANTS[grant]], next(COUNTER))
        token = hashlib.sha256(seed.encode("utf-8")).hexdigest()
        self._send(200, {"token_type": "Bearer", "scope": form.get("scope", ""), "expires_in": 3600,
                         "access_token": "at-" + token, "refresh_token": "rt-" + token})


def main():
    parser = argparse.ArgumentParser(description="Stand-in OAuth sign-in server (token endpoint)")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=18475)
    args = parser.parse_args()
    print("stand-in sign-in server on %s:%d" % (args.host, args.port), flush=True)
    ThreadingHTTPServer((args.host, args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
