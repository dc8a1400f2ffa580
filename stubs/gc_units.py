#!/usr/bin/env python3
"""Stand-in units: a plain replacement for the networked IR, serial and relay units that
gc_commons talks to. It is not their firmware; it answers what the library sends, as the
library's code shows it, so the library's jobs can run on a machine without the hardware.

Each unit runs on its own loopback address (run it in a network namespace of its own):
  iTach   127.0.0.2  TCP 4998, HTTP 80 (/config.htm)
  Flex    127.0.0.3  TCP 4998, HTTP 80 (/api/v1/version/ and /api/v1/network/ among them)
  GC200   127.0.0.4  HTTP 80 only (PUT /api/host/id wants the password "standin")
  GC-100  127.0.0.5  TCP 4998, TCP 4999 (serial connector 1 with a GC-IRL on it)
  GC-IRL  a pseudo-terminal, named on the output ("GC-IRL serial port: /dev/pts/N")
Every unit sends a beacon each second to 127.0.0.1:9131 from its own address.

Usage: python3 stubs/gc_units.py CODES_FILE
CODES_FILE holds one IR code in GC format per line: the codes the units "learn". Every
command and request is logged to stdout; "ready" is printed once everything listens.
"""
import json
import os
import re
import select
import socket
import socketserver
import sys
import threading
import time
import tty
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

UNITS = {
    "itach": {"address": "127.0.0.2", "version": "710-1001-05", "mac": "02000000A002", "make": "StandIn",
              "model": "iTachWF2IR", "host": "itach-standin", "pcb": "025-0026-06", "error": "ERR_001",
              "macreply": "MACaddress,", "devices": "device,0,0 WIFI\rdevice,1,3 IR\rendlistdevices",
              "network": {}},
    "flex": {"address": "127.0.0.3", "version": "710-2000-21", "mac": "02000000A003", "make": "StandIn",
             "model": "Flex WiFi", "host": "flex-standin", "board": 10, "pcb": "025-0034-10", "error": "ERR 001",
             "macreply": "MAC,", "devices": "device,0,0 WIFI\rdevice,1,1 IR\rendlistdevices",
             "network": {"DHCP": True}},
    "gc200": {"address": "127.0.0.4", "version": "710-4001-03", "mac": "02000000A004", "make": "StandIn",
              "model": "GC200 IR", "host": "gc200-standin", "line": "IR", "pcb": "025-0036-01", "sn": "SI0004",
              "password": "standin", "pages": "GC200_IR_1.2,StandIn", "led": "0,1,500,500"},
    "gc100": {"address": "127.0.0.5", "version": "3.0-12", "mac": "02000000A005", "make": "StandIn",
              "model": "GC-100-12", "host": "gc100-standin", "pcb": "", "error": "Unknown Command 1",
              "devices": "device,1,1 SERIAL\rdevice,2,1 SERIAL\rdevice,3,3 IR\rendlistdevices"},
}
IR_ERRORS = {"itach": "ERR_010", "flex": "ERR IR006", "gc100": "Unknown Command 10"}
CODES = []


def log(*parts):
    print(*parts, flush=True)


def compress(code):
    """GC text to the compressed form: A to O for the first 15 distinct pairs, no comma after a letter."""
    fields = code.split(",")
    text, letters, after_letter = ",".join(fields[:6]), {}, False
    for i in range(6, len(fields) - 1, 2):
        pair = fields[i] + "," + fields[i + 1]
        if pair in letters:
            text += letters[pair]
            after_letter = True
            continue
        if len(letters) < 15:
            letters[pair] = chr(ord("A") + len(letters))
        text += ("" if after_letter else ",") + pair
        after_letter = False
    return text


def send_codes(send, stop, prefix, compressed):
    """Sends each code, about a second apart, starting about a second from now."""
    for code in CODES:
        if stop.wait(1.0):
            return
        try:
            send(prefix + (compress(code) if compressed else code) + "\r")
        except OSError:
            return


def command_reply(name, unit, command, send, learning):
    fields = command.split(",")
    if command == "getversion":
        return ("version,0," if name == "gc100" else "") + unit["version"]
    if command == "getmac" and "macreply" in unit:
        return unit["macreply"] + unit["mac"]
    if command == "getdevices":
        return unit["devices"]
    if fields[0] == "setbrand" and len(fields) == 4:
        unit["make"], unit["model"], unit["host"] = fields[1:]
        return command
    if fields[0] == "setmac" and len(fields) in (2, 5):
        unit["mac"] = fields[1]
        if len(fields) == 5:
            unit["make"], unit["model"], unit["host"] = fields[2:]
        return command
    if command == "get_IRL":
        learning["stop"].set()
        learning["stop"] = threading.Event()
        threading.Thread(target=send_codes, args=(send, learning["stop"], "", False), daemon=True).start()
        return "IR Learner Enabled"
    if command == "stop_IRL":
        learning["stop"].set()
        return "IR Learner Disabled"
    if fields[0] == "sendir" and len(fields) >= 6:
        return "completeir,%s,%s" % (fields[1], fields[2]) if len(fields) % 2 == 0 else IR_ERRORS[name]
    if fields[0] == "set_SERIAL" and len(fields) == 5:
        return command[len("set_"):]
    return unit["error"]


def command_server(name, unit):
    class Handler(socketserver.BaseRequestHandler):
        def handle(self):
            lock, learning, pending = threading.Lock(), {"stop": threading.Event()}, ""

            def send(text):
                with lock:
                    self.request.sendall(text.encode("ascii"))
            try:
                while True:
                    data = self.request.recv(1024)
                    if not data:
                        break
                    pending += data.decode("ascii", "replace")
                    while "\r" in pending:
                        command, pending = pending.split("\r", 1)
                        command = command.strip("\n")
                        log(name, "tcp 4998 <", repr(command))
                        send(command_reply(name, unit, command, send, learning) + "\r")
            except OSError:
                pass
            learning["stop"].set()
    return Handler


def serial_connector_server(name):
    class Handler(socketserver.BaseRequestHandler):
        def handle(self):
            log(name, "tcp 4999 connected")
            stop = threading.Event()
            send_codes(lambda text: self.request.sendall(text.encode("ascii")), stop, "GC-IRL", True)
            self.request.recv(1)
    return Handler


class TcpServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def id_json(name, unit):
    if name == "flex":
        return {"Make": unit["make"], "Model": unit["model"], "FirmwareVersion": unit["version"],
                "BoardVersion": unit["board"], "MACaddress": unit["mac"]}
    return {"make": unit["make"], "model": unit["model"], "host": unit["host"], "line": unit["line"],
            "firmware": unit["version"], "board": unit["pcb"], "MACaddress": unit["mac"]}


def http_server(name, unit):
    class Handler(BaseHTTPRequestHandler):
        protocol_version = "HTTP/1.1"

        def log_message(self, format, *args):
            pass

        def reply(self, status, body, content_type="application/json"):
            data = (body if isinstance(body, str) else json.dumps(body)).encode("utf-8")
            self.send_response(status)
            self.send_header("Content-Type", content_type)
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def do_GET(self):
            path = urllib.parse.urlsplit(self.path).path
            log(name, "GET", self.path)
            if path == "/api/host/id" and name in ("flex", "gc200"):
                self.reply(200, id_json(name, unit))
            elif path == "/api/v1/version/" and name == "flex":
                self.reply(200, {"Make": unit["make"], "Model": unit["model"], "Host": unit["host"],
                                 "FirmwareVersion": unit["version"]})
            elif path == "/api/v1/network/" and name == "flex":
                self.reply(200, unit["network"])
            elif path == "/api/host/id/unit" and name == "gc200":
                self.reply(200, {"SN": unit["sn"], "address": unit["address"]})
            elif path == "/version.csv" and unit.get("pages"):
                self.reply(200, unit["pages"], "text/csv")
            elif path == "/config.htm" and name == "itach":
                self.reply(200, "".join("%s=%s\n" % item for item in sorted(unit["network"].items())), "text/plain")
            else:
                self.reply(404, {"error": "not found"})

        def body(self):
            return self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")

        def do_PUT(self):
            body = self.body()
            log(name, "PUT", self.path, body)
            values = json.loads(body or "{}")
            if self.path == "/api/host/id" and name == "gc200":
                if self.headers.get("Authorization") != "HostID " + unit["password"]:
                    return self.reply(401, {"error": "unauthorized"})
                for key, field in (("MACaddress", "mac"), ("make", "make"), ("model", "model"), ("host", "host")):
                    if values.get(key):
                        unit[field] = values[key]
                self.reply(200, id_json(name, unit))
            elif self.path == "/api/v1/network/" and name == "flex":
                unit["network"] = values
                self.reply(200, values)
            elif self.path == "/api/host/LEDs/1" and name == "gc200":
                unit["led"] = values.get("sequence", unit["led"])
                self.reply(200, {"sequence": unit["led"]})
            else:
                self.reply(404, {"error": "not found"})

        def do_POST(self):
            body = self.body()
            log(name, "POST", self.path, body)
            irport = re.fullmatch(r"/api/v1/irports/(\d+)/sendir", self.path)
            if name == "gc200" and self.path in ("/api/host/storage/format/", "/api/host/reset/"):
                if self.path == "/api/host/storage/format/":
                    unit["pages"] = None
                self.reply(200, {})
            elif name == "gc200" and self.path == "/api/host/storage/validate/manifest.csv":
                self.reply(200 if unit["pages"] else 404, {})
            elif name == "flex" and self.path == "/api/v1/network/":
                unit["network"] = json.loads(body or "{}")
                self.reply(200, unit["network"])
            elif name == "flex" and self.path == "/api/v1/disk/format/":
                self.reply(200, {})
            elif name == "flex" and irport:
                code = json.loads(body)
                pulses = [p for p in (code.get("preamble") or "").split(",") + code.get("irCode", "").split(",") if p]
                if len(pulses) % 2:
                    return self.reply(400, {"error": "odd number of pulse values"})
                self.reply(200, dict(code, port=int(irport.group(1))))
            elif name == "itach" and self.path == "/config.htm":
                form = dict(urllib.parse.parse_qsl(body, keep_blank_values=True))
                form.setdefault("LOCK", "off")
                form.setdefault("DHCP", "off")
                unit["network"] = form
                self.reply(200, "<html><body>Saved</body></html>", "text/html")
            else:
                self.reply(404, {"error": "not found"})
    return ThreadingHTTPServer((unit["address"], 80), Handler)


def beacon(name, unit):
    return ("AMXB<-UUID={0}_{1}><-SDKClass=Utility><-Make={2}><-Model={3}><-Revision={4}><-Pkg_Level=GCPK002>"
            "<-Config-Name={5}><-Config-URL=http://{6}><-PCB_PN={7}><-Status=Ready>\r").format(
        name, unit["mac"], unit["make"], unit["model"], unit["version"], unit["host"], unit["address"], unit["pcb"])


def send_beacons():
    sockets = {}
    for name, unit in UNITS.items():
        sockets[name] = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        sockets[name].bind((unit["address"], 0))
    while True:
        for name, unit in UNITS.items():
            try:
                sockets[name].sendto(beacon(name, unit).encode("ascii"), ("127.0.0.1", 9131))
            except OSError:
                pass
        time.sleep(1.0)


def gc_irl(master):
    """A GC-IRL on a pseudo-terminal: gv and id answer, e4 starts learning."""
    pending, stop = "", threading.Event()
    while True:
        select.select([master], [], [])
        pending += os.read(master, 1024).decode("ascii", "replace")
        lines = re.split(r"[\r\n]+", pending)
        pending = lines.pop()
        for command in filter(None, lines):
            log("gcirl serial <", repr(command))
            if command == "gv":
                os.write(master, b"ver,1.0\r")
            elif command == "id":
                os.write(master, b"device,GC-IRL\r")
            elif command == "e4":
                stop.set()
                stop = threading.Event()
                write = lambda text: os.write(master, text.encode("ascii"))
                threading.Thread(target=send_codes, args=(write, stop, "GC-IRL", True), daemon=True).start()


def main():
    with open(sys.argv[1]) as codes:
        CODES.extend(line.strip() for line in codes if line.strip())
    servers = [TcpServer((UNITS[name]["address"], 4998), command_server(name, UNITS[name]))
               for name in ("itach", "flex", "gc100")]
    servers.append(TcpServer((UNITS["gc100"]["address"], 4999), serial_connector_server("gc100")))
    servers += [http_server(name, UNITS[name]) for name in ("itach", "flex", "gc200")]
    for server in servers:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    threading.Thread(target=send_beacons, daemon=True).start()
    master, slave = os.openpty()
    tty.setraw(slave)
    log("GC-IRL serial port:", os.ttyname(slave))
    threading.Thread(target=gc_irl, args=(master,), daemon=True).start()
    log("ready")
    threading.Event().wait()


if __name__ == "__main__":
    main()
