#!/usr/bin/env python3
"""STAND-IN, not the real thing: the vendor's key-update web service that the USB License Key Updater
asks. It serves the three POST actions under usbkeyupdater/ with the JSON of frmMain's request and
response classes. As a licence server it refuses every licence: the password list and the activation
are always refused. The status of a key comes from its records, a JSON file read at each request:

    {"1001": {"activated": true, "passwords": ["PASSWORD1", "PASSWORD2"]},
     "1002": {"activated": false, "activate_by_email": true}}

Usage: python3 keyservice.py RECORDS.json [--port 8080] [--user NAME --password SECRET]
With --user and --password it answers 401 (WWW-Authenticate: Basic) until a request carries them.
"""
import argparse
import base64
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse


def status(record, request):
    if record is None:
        return {"Error": "This USB license key is not known."}
    if not record.get("activated", False):
        return {"NeedsToBeActivated": True,
                "AvailableActivationMethods": {"ConfirmActivationEmail": record.get("activate_by_email", False)}}
    return {"UpdatesAvailable": (request.get("Passwords") or []) != record.get("passwords", [])}


ACTIONS = {
    "apigetusbkeyupdatesavailable": status,
    "apigetusbkeypasswordlist": lambda record, request: {
        "Error": "The password list of this USB license key is not available."},
    "apiactivateusbkeyconfirmactivationemail": lambda record, request: {
        "Success": False, "Errors": ["This USB license key cannot be activated with this email address."]},
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        url = urlparse(self.path)
        action = ACTIONS.get(parse_qs(url.query).get("action", [""])[0])
        if self.server.credentials and self.headers.get("Authorization") != self.server.credentials:
            return self.answer(401, {"Error": "Unauthorized"}, {"WWW-Authenticate": 'Basic realm="usbkeyupdater"'})
        if not url.path.endswith("/usbkeyupdater/") or action is None:
            return self.answer(404, {"Error": "Not found"})
        with open(self.server.records_file, encoding="utf-8") as f:
            records = json.load(f)
        request = json.loads(body or b"{}")
        self.answer(200, action(records.get(str(request.get("HardwareId"))), request))

    def answer(self, code, payload, headers=None):
        data = json.dumps(payload).encode("utf-8")
        self.send_response(code)
        for name, value in dict(headers or {}, **{"Content-Type": "application/json"}).items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the vendor's key-update web service.")
    parser.add_argument("records")
    parser.add_argument("--port", type=int, default=8080)
    parser.add_argument("--user")
    parser.add_argument("--password")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.records_file = args.records
    server.credentials = None
    if args.user is not None:
        token = base64.b64encode(("%s:%s" % (args.user, args.password or "")).encode("utf-8")).decode("ascii")
        server.credentials = "Basic " + token
    print("key-update service stand-in on http://127.0.0.1:%d/" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
