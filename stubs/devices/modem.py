#!/usr/bin/env python3
"""Stand-in for a Hayes-style telephone modem with caller ID (the station's spModem). It echoes what it
receives (E1), answers each command line (AT..., ended by CR; a ';' ends the command too): ATZ, ATH0,
AT+VCID=n -> OK; ATDTnumber -> the line's dial result, OK (connected: ATDT...; returns to command mode),
NO DIALTONE or NO CARRIER. It prints every command.
Commands (stdin or --control port): line ok|nodialtone|nocarrier (result of the next dials, ok at start) |
ring [NUMBER [NAME]] (RING, and with caller ID on (AT+VCID=1) DATE/TIME/NMBR/NAME records; NUMBER or NAME
O = out of area, P = private) | state.
Usage: modem.py COM7.dev [--control PORT]"""
import os, sys, threading, time
from common import open_port, num, log, serve_commands

fd = open_port(sys.argv[1])
state = {"line": "ok", "vcid": 0, "dialled": ""}
RESULTS = {"ok": "OK", "nodialtone": "NO DIALTONE", "nocarrier": "NO CARRIER"}


def send(text):
    os.write(fd, text.encode("latin-1"))


def command(cmd):
    c = cmd.strip().upper().replace(" ", "")
    if not c.startswith("AT"):
        return
    log("<- station: %s" % c)
    if c.startswith("ATDT"):
        state["dialled"] = c[4:]
        time.sleep(0.3)  # dialling
        reply = RESULTS[state["line"]]
    elif c.startswith("AT+VCID="):
        state["vcid"] = int(c[8:] or 0)
        reply = "OK"
    else:  # ATZ, ATH0 ...
        reply = "OK"
    send("\r\n%s\r\n" % reply)
    log("-> station: %s" % reply)


def reader():
    line = ""
    while True:
        try:
            data = os.read(fd, 256).decode("latin-1")
        except OSError:
            time.sleep(0.2)
            continue
        send(data)  # echo
        for ch in data:
            if ch in "\r;":
                command(line)
                line = ""
            elif ch != "\n":
                line += ch


def control(w):
    if w[0] == "line":
        state["line"] = w[1] if w[1] in RESULTS else state["line"]
        return "line: " + state["line"]
    if w[0] == "ring":
        text = "\r\nRING\r\n"
        if state["vcid"] and len(w) > 1:
            text += "\r\nDATE = %s\r\nTIME = %s\r\nNMBR = %s\r\n" % (time.strftime("%m%d"), time.strftime("%H%M"), w[1])
            if len(w) > 2:
                text += "NAME = %s\r\n" % " ".join(w[2:])
        send(text)
        return "rang" + (" with caller ID " + " ".join(w[1:]) if state["vcid"] and len(w) > 1 else "")
    if w[0] == "state":
        return "line %s, caller ID %s, last dialled %s" % (state["line"], "on" if state["vcid"] else "off", state["dialled"] or "-")
    return "unknown command " + w[0]


threading.Thread(target=reader, daemon=True).start()
serve_commands(control, num(sys.argv[3]) if len(sys.argv) > 3 else 0)
