#!/usr/bin/env python3
"""Stand-in for the maker's error-report server, for runs and tests on this machine.

Receives the reports that ErrorReporting.exe posts (application/x-www-form-urlencoded) and stores
each one, as received, in a numbered file of the given folder; answers 200 to a POST it stored.
usage: report_server.py FOLDER [PORT]  (port 8765 by default, on 127.0.0.1)
"""
import http.server
import os
import sys

folder = sys.argv[1]
port = int(sys.argv[2]) if len(sys.argv) > 2 else 8765
os.makedirs(folder, exist_ok=True)


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        name = os.path.join(folder, "report-%04d.txt" % (len(os.listdir(folder)) + 1))
        with open(name, "wb") as f:
            f.write(body)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(b"OK")


http.server.HTTPServer(("127.0.0.1", port), Handler).serve_forever()
