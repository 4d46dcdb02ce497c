#!/usr/bin/env python3
"""Stand-in for the STR Translator (the serial bridge between the hub and the STR intercom devices).
Packets both ways: [n][cmd][data..][chk], n = count of cmd+data bytes, chk = 255 - (sum of cmd+data) % 256.
It answers the hub's handshake (32 -> OK 16; 33 -> handshake 34), pings (40 -> 40), device tests
(0x41 a1 a2 -> 49 a1 a2 status, status 1 while that device's LED is set on by command 69), OK (16) to the
other commands, and a checksum fault (17 1) to a bad packet. It prints each packet the hub sends, decoded,
and sends on demand (stdin or --control port):
  call A1 A2 CODE         call request 48 (129 call, 1 short press, 4/132 door button, 3/131 input 1 on/off...)
  input A1 A2 1|2 on|off  call request 48 for wired input 1 (code 3) or 2 (code 2), off = +128
  card A1 A2 T1..T5       card read 50 (five tag bytes)      cardtype TYPE A1 A2   card device 51
  code A1 A2 D1..D5       keypad code 52 (five bytes)        panel STATION BUTTON  TT33 panel button 57
  status CODE [B3 B4 B5]  status 80 (0 idle, 4 active a1 a2, 6 active a1 a2 station)
  fault N | ping | disconnect | send CMD [DATA..]
Numbers are decimal or 0x-hex. Usage: str_translator.py COM3.dev [--control PORT]"""
import os, sys, threading, time
from common import open_port, num, show, log, serve_commands

NAMES = {16: "OK", 32: "handshake request", 33: "acknowledge", 34: "handshake", 40: "ping", 0x41: "test",
         64: "call to a1 a2 type from a1 a2", 66: "call next a1 a2", 69: "LED a1 a2 on", 73: "TT33 call station a1 a2 last",
         79: "cancel call", 0x84: "door release SM333 secs(+128 relay 2) a1 a2", 0x85: "card tone tone a1 a2",
         0x86: "keypad tone tone a1 a2", 153: "disconnect"}

fd = open_port(sys.argv[1])
lock = threading.Lock()
leds = {}


def send(cmd, *data):
    body = [cmd] + [d & 0xFF for d in data]
    pkt = bytes([len(body)] + body + [255 - sum(body) % 256])
    with lock:
        os.write(fd, pkt)
    log("-> hub:", show(pkt))


def answer(p):
    cmd, data = p[1], p[2:-1]
    if (255 - sum(p[1:-1]) % 256) != p[-1]:
        log("<- hub: bad checksum", show(p))
        return send(17, 1)
    log("<- hub: %s  [%s]  %s" % (NAMES.get(cmd, "command %d" % cmd), show(data), show(p)))
    if cmd == 32:
        send(16)
    elif cmd == 33:
        send(34)
    elif cmd == 40:
        send(40)
    elif cmd == 0x41:
        send(49, data[0], data[1], 1 if leds.get((data[0], data[1])) else 0)
    elif cmd == 69:
        leds[(data[0], data[1])] = data[2] == 1
        send(16)
    elif cmd not in (16, 153):
        send(16)


def reader():
    buf = b""
    while True:
        try:
            buf += os.read(fd, 256)
        except OSError:
            time.sleep(0.2)
            continue
        while buf and len(buf) >= buf[0] + 2:
            n = buf[0] + 2
            answer(buf[:n])
            buf = buf[n:]


def command(w):
    a = [num(x) for x in w[1:] if x not in ("on", "off")]
    c = w[0]
    if c == "call": send(48, *a[:3])
    elif c == "input": send(48, a[0], a[1], (3 if a[2] == 1 else 2) + (128 if w[4] == "off" else 0))
    elif c == "card": send(50, *a[:7])
    elif c == "cardtype": send(51, *a[:3])
    elif c == "code": send(52, *a[:7])
    elif c == "panel": send(57, *a[:2])
    elif c == "status": send(80, *(a + [0, 0, 0])[:4])
    elif c == "fault": send(17, a[0])
    elif c == "ping": send(40)
    elif c == "disconnect": send(153)
    elif c == "send": send(a[0], *a[1:])
    else: return "unknown command " + c
    return "ok"


threading.Thread(target=reader, daemon=True).start()
serve_commands(command, num(sys.argv[3]) if len(sys.argv) > 3 else 0)
