#!/usr/bin/env python3
"""Stand-in for the admin's report address: a small HTTP receiver on this machine that saves
each report posted to it (Fix EAC's EAC_Report.zip) into a folder.
Usage: report-receiver.py PORT FOLDER, with ReportUrl set to http://127.0.0.1:PORT/"""
import http.server
import os
import sys
import time

port, folder = int(sys.argv[1]), sys.argv[2]
os.makedirs(folder, exist_ok=True)


class Receiver(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        name = os.path.basename(self.headers.get_filename() or "report.bin")
        path = os.path.join(folder, time.strftime("%Y%m%d-%H%M%S-") + name)
        with open(path, "wb") as f:
            f.write(body)
        print("saved", path, flush=True)
        self.send_response(200)
        self.end_headers()


http.server.HTTPServer(("127.0.0.1", port), Receiver).serve_forever()
