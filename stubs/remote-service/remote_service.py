#!/usr/bin/env python3
# Stand-in for the product's remote HTTP services that ServiceVisitor calls (POST to base URL +
# method name). It computes every reply from the request:
#   - a method named "Fail" answers 500;
#   - a JSON object body (JSON content type) comes back with "Method": <method name> added;
#   - any other body (e.g. the raw byte overload, which sets no content type) is echoed back.
# Usage: remote_service.py PORT   (0 = a free port; the chosen port is the first stdout line)
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        method = self.path.split("?")[0].rstrip("/").split("/")[-1]
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if method == "Fail":
            self.reply(500, b"Fail", "text/plain")
            return
        if "json" in (self.headers.get("Content-Type") or ""):
            try:
                value = json.loads(body.decode("utf-8"))
            except ValueError:
                value = None
            if isinstance(value, dict):
                value["Method"] = method
                self.reply(200, json.dumps(value).encode("utf-8"), "application/json; charset=utf-8")
                return
        self.reply(200, body, "application/octet-stream")

    def reply(self, status, data, contentType):
        self.send_response(status)
        self.send_header("Content-Type", contentType)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()
