#!/usr/bin/env python3
"""Stand-in for a network printer (a device that can't be had here).

An HTTPS server with a self-signed certificate made at start, on the address and port it is
given, answering from a printer description file (JSON, see printer.json):
  POST /snmp                      SNMP v2c over HTTPS: get returns the current values of the asked
                                  OIDs, set stores them; needs HTTP basic authentication with the
                                  description's EWS password ("admin:<password>"), else 401.
  GET  /DevMgmt/DiscoveryTree.xml, /DevMgmt/ProductConfigDyn.xml, /IoMgmt/Adapters,
       /IoMgmt/Adapters/Eth0/Protocols, /IoMgmt/Adapters/Eth0/Profiles/Active   LEDM pages
  POST /Utilities/ICCJob, GET /Utilities/ICCStatus   the internet connectivity check
Any other path is 404.

    python3 stubs/printer/printer.py --address 127.0.0.2 --port 443 --description stubs/printer/printer.json
"""
import argparse
import base64
import json
import os
import ssl
import subprocess
import tempfile
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PROXY_SERVER_OID = "1.3.6.1.4.1.11.2.4.3.18.12.0"
PROXY_PORT_OID = "1.3.6.1.4.1.11.2.4.3.18.13.0"

DD = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/"
IO = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30"
MAP = "http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27"
NS = 'xmlns:dd="%s" xmlns:io="%s" xmlns:map="%s"' % (DD, IO, MAP)

# --- BER ---------------------------------------------------------------------------------

def ber(tag, content):
    n = len(content)
    if n < 0x80:
        length = bytes([n])
    else:
        raw = n.to_bytes((n.bit_length() + 7) // 8, "big")
        length = bytes([0x80 | len(raw)]) + raw
    return bytes([tag]) + length + content


def read(data, pos):
    """One tag-length-value at pos: (tag, content, next position)."""
    tag, n = data[pos], data[pos + 1]
    pos += 2
    if n & 0x80:
        count = n & 0x7F
        n = int.from_bytes(data[pos:pos + count], "big")
        pos += count
    if pos + n > len(data):
        raise ValueError("truncated BER value")
    return tag, data[pos:pos + n], pos + n


def items(content):
    pos = 0
    while pos < len(content):
        tag, value, pos = read(content, pos)
        yield tag, value


def integer(value):
    return ber(0x02, value.to_bytes(max(1, (value.bit_length() + 8) // 8), "big", signed=True))


def oid_text(content):
    arcs, arc = [content[0] // 40, content[0] % 40], 0
    for b in content[1:]:
        arc = (arc << 7) | (b & 0x7F)
        if not b & 0x80:
            arcs.append(arc)
            arc = 0
    return ".".join(map(str, arcs))


def oid_bytes(text):
    arcs = [int(a) for a in text.split(".")]
    out = bytearray([arcs[0] * 40 + arcs[1]])
    for arc in arcs[2:]:
        groups = [arc & 0x7F]
        while arc > 0x7F:
            arc >>= 7
            groups.insert(0, 0x80 | (arc & 0x7F))
        out += bytes(groups)
    return ber(0x06, bytes(out))


# --- the printer ---------------------------------------------------------------------------

class Printer:
    def __init__(self, description):
        self.d = description
        self.lock = threading.Lock()
        self.icc_polls = None

    def value(self, oid):
        if oid == PROXY_SERVER_OID:
            return ber(0x04, self.d.get("proxyServer", "").encode())
        if oid == PROXY_PORT_OID:
            return integer(int(self.d.get("proxyPort", 0)))
        return ber(0x80, b"")  # noSuchObject

    def store(self, oid, tag, content):
        if oid == PROXY_SERVER_OID and tag == 0x04:
            self.d["proxyServer"] = content.decode()
        elif oid == PROXY_PORT_OID and tag == 0x02:
            self.d["proxyPort"] = int.from_bytes(content, "big", signed=True)

    def snmp(self, body):
        """Answers a get (0xA0) or set (0xA3) request with a response (0xA2)."""
        _, message, _ = read(body, 0)
        (_, version), (_, community), (pdu_type, pdu) = list(items(message))
        (_, request_id), _, _, (_, bindings) = list(items(pdu))
        out = b""
        with self.lock:
            for _, binding in items(bindings):
                (_, oid), (tag, content) = list(items(binding))
                name = oid_text(oid)
                if pdu_type == 0xA3:
                    self.store(name, tag, content)
                out += ber(0x30, oid_bytes(name) + self.value(name))
        response = ber(0x02, request_id) + integer(0) + integer(0) + ber(0x30, out)
        return ber(0x30, ber(0x02, version) + ber(0x04, community) + ber(0xA2, response))

    def ledm(self, path):
        d = self.d
        pages = {
            "/DevMgmt/DiscoveryTree.xml": lambda: "<ledm:DiscoveryTree xmlns:ledm=\"%s\" %s>%s</ledm:DiscoveryTree>" % (
                MAP, NS, "".join("<map:SupportedTree><dd:ResourceURI>%s</dd:ResourceURI></map:SupportedTree>" % uri for uri in
                                 ["/DevMgmt/ProductConfigDyn.xml", "/IoMgmt/IoMgmtManifest.xml"]
                                 + (["/Utilities/UtilitiesManifest.xml"] if d.get("iccSupported") else []))),
            "/DevMgmt/ProductConfigDyn.xml": lambda: "<prdcfgdyn:ProductConfigDyn xmlns:prdcfgdyn=\"urn:productconfigdyn\" %s>"
                "<prdcfgdyn:ProductInformation><dd:MakeAndModelBase>%s</dd:MakeAndModelBase><dd:SerialNumber>%s</dd:SerialNumber>"
                "<dd:UUID>%s</dd:UUID></prdcfgdyn:ProductInformation></prdcfgdyn:ProductConfigDyn>" % (NS, d["model"], d["serialNumber"], d["uuid"]),
            "/IoMgmt/Adapters": lambda: "<io:Adapters %s><io:Adapter><io:HardwareConfig><dd:Name>eth0</dd:Name>"
                "<dd:DeviceConnectivityPortType>ethernet</dd:DeviceConnectivityPortType><dd:MacAddress>%s</dd:MacAddress>"
                "<dd:IsConnected>true</dd:IsConnected></io:HardwareConfig><map:ResourceNode><map:ResourceLink>"
                "<dd:ResourceURI>/IoMgmt/Adapters/Eth0</dd:ResourceURI></map:ResourceLink></map:ResourceNode></io:Adapter></io:Adapters>" % (
                NS, d.get("macAddress", "")),
            "/IoMgmt/Adapters/Eth0/Protocols": lambda: "<io:Protocols %s><io:Protocol><dd:Hostname>%s</dd:Hostname>%s%s</io:Protocol></io:Protocols>" % (
                NS, d["hostName"],
                "<dd:IPv4>enabled</dd:IPv4><io:Addresses><io:IPv4Addresses><io:IPv4Address><dd:IPv4Address>%s</dd:IPv4Address>"
                "</io:IPv4Address></io:IPv4Addresses></io:Addresses>" % d["ipv4"] if d.get("ipv4") else "<dd:IPv4>disabled</dd:IPv4>",
                "<dd:IPv6>enabled</dd:IPv6><io:Addresses><io:IPv6Addresses><io:IPv6Address><dd:IPv6Address>%s</dd:IPv6Address>"
                "</io:IPv6Address></io:IPv6Addresses></io:Addresses>" % d["ipv6"] if d.get("ipv6") else "<dd:IPv6>disabled</dd:IPv6>"),
            "/IoMgmt/Adapters/Eth0/Profiles/Active": lambda: "<io:NetworkProfiles %s><io:NetworkProfile>%s%s</io:NetworkProfile></io:NetworkProfiles>" % (
                NS,
                "<io:IPv4Network><dd:IPv4>%s</dd:IPv4><dd:IPAddress>%s</dd:IPAddress></io:IPv4Network>" % ("enabled" if d.get("ipv4") else "disabled", d.get("ipv4", "")),
                "<io:IPv6Network><dd:IPv6>%s</dd:IPv6><dd:IPAddress>%s</dd:IPAddress></io:IPv6Network>" % ("enabled" if d.get("ipv6") else "disabled", d.get("ipv6", ""))),
        }
        if path == "/Utilities/ICCStatus" and d.get("iccSupported"):
            return self.icc_status()
        page = pages.get(path)
        return page() if page else None

    def icc_job(self):
        with self.lock:
            self.icc_polls = 0

    def icc_status(self):
        """One poll says the check is running; the next gives the description's end."""
        with self.lock:
            if self.icc_polls is None:
                state, details = "checkNotStarted", ""
            elif self.icc_polls == 0:
                state, details = "checkInProgress", ""
            else:
                state, details = self.d.get("iccState", "checkCompleted"), self.d.get("iccErrorDetails", "connected")
            if self.icc_polls is not None:
                self.icc_polls += 1
        return "<icc:ICCStatus xmlns:icc=\"urn:iccstatus\"><icc:State>%s</icc:State><icc:ErrorDetails>%s</icc:ErrorDetails></icc:ICCStatus>" % (state, details)


def handler(printer):
    class Handler(BaseHTTPRequestHandler):
        def answer(self, status, body=b"", content_type="text/xml"):
            self.send_response(status)
            self.send_header("Content-Type", content_type)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def do_GET(self):
            page = printer.ledm(self.path)
            self.answer(200, page.encode()) if page is not None else self.answer(404)

        def do_POST(self):
            body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
            if self.path == "/snmp":
                expected = "Basic " + base64.b64encode(("admin:" + printer.d.get("ewsPassword", "")).encode()).decode()
                if self.headers.get("Authorization") != expected:
                    self.answer(401)
                    return
                try:
                    self.answer(200, printer.snmp(body), "application/octet-stream")
                except (ValueError, IndexError):
                    self.answer(400)
            elif self.path == "/Utilities/ICCJob" and printer.d.get("iccSupported"):
                printer.icc_job()
                self.answer(202)
            else:
                self.answer(404)

        def log_message(self, *args):
            pass
    return Handler


def main():
    parser = argparse.ArgumentParser(description="Stand-in printer: LEDM, ICC and SNMP over HTTPS")
    parser.add_argument("--address", default="127.0.0.2")
    parser.add_argument("--port", type=int, default=443)
    parser.add_argument("--description", required=True, help="printer description JSON file")
    args = parser.parse_args()
    with open(args.description) as f:
        printer = Printer(json.load(f))
    folder = tempfile.mkdtemp()
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2", "-subj", "/CN=" + printer.d["hostName"],
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server_class = ThreadingHTTPServer
    if ":" in args.address:
        server_class = type("IPv6Server", (ThreadingHTTPServer,), {"address_family": __import__("socket").AF_INET6})
    server = server_class((args.address, args.port), handler(printer))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on https://%s:%d" % (args.address, args.port), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
