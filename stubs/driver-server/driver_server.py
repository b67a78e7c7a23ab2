#!/usr/bin/env python3
"""Stand-in for the driver package server (a server that can't be had here).

An HTTPS server with a certificate made at start for 127.0.0.1, serving the files of the folder
it is given: the package-info XML (SmartDriverPackageInfo*.xml, where "{server}" stands for this
server's own address) and the packages it names. Its certificate is made at the first start and kept
in ~/.standin-driver-server; it prints its path first, for the client machine to trust (Mono:
cert-sync --user <path>), then the address it listens on.

    python3 stubs/driver-server/driver_server.py --port 8743 --folder stubs/driver-server/files
"""
import argparse
import functools
import os
import ssl
import subprocess
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer


class Handler(SimpleHTTPRequestHandler):
    def do_GET(self):
        path = self.translate_path(self.path)
        if path.endswith(".xml") and os.path.isfile(path):
            with open(path) as f:
                body = f.read().replace("{server}", "https://127.0.0.1:%d" % self.server.server_port).encode()
            self.send_response(200)
            self.send_header("Content-Type", "text/xml")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)
        else:
            super().do_GET()

    def log_message(self, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description="Stand-in driver package server")
    parser.add_argument("--port", type=int, default=8743)
    parser.add_argument("--folder", required=True)
    args = parser.parse_args()
    # One certificate per machine, made at the first start, so that trusting it once holds.
    folder = os.path.join(os.path.expanduser("~"), ".standin-driver-server")
    os.makedirs(folder, exist_ok=True)
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    if not os.path.exists(cert):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-subj", "/CN=127.0.0.1",
                        "-addext", "subjectAltName=IP:127.0.0.1", "-keyout", key, "-out", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), functools.partial(Handler, directory=args.folder))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("certificate %s" % cert, flush=True)
    print("listening on https://127.0.0.1:%d" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
