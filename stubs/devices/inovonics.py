#!/usr/bin/env python3
"""Stand-in for the Inovonics wireless receiver (network coordinator) on a serial port. It sends the
hub a received-message frame on demand: [0x72][16][device id, 4 bytes, high first][8 bytes 0]
[inputs: bit 0 input 1, bit 1 input 2][status: bit 3 reset, bit 5 tamper, bit 6 low battery][chk],
chk = sum of the frame's bytes % 256. It prints anything the hub writes to it.
Commands (stdin or --control port): event DEVICEID [in1] [in2] [reset] [tamper] [lowbat]
(the words name the bits that are set; e.g. `event 123456 in1`, then `event 123456` for input 1 clear).
Usage: inovonics.py COM6.dev [--control PORT]"""
import os, sys, threading, time
from common import open_port, num, show, log, serve_commands

fd = open_port(sys.argv[1])
INPUT = {"in1": 1, "in2": 2}
STATUS = {"reset": 8, "tamper": 32, "lowbat": 64}


def reader():
    while True:
        try:
            log("<- hub:", show(os.read(fd, 64)))
        except OSError:
            time.sleep(0.2)


def command(w):
    if w[0] != "event":
        return "unknown command " + w[0]
    dev = num(w[1])
    f = [0x72, 16] + list(dev.to_bytes(4, "big")) + [0] * 8
    f += [sum(INPUT.get(x, 0) for x in w[2:]), sum(STATUS.get(x, 0) for x in w[2:])]
    f.append(sum(f) % 256)
    os.write(fd, bytes(f))
    return "-> hub: " + show(f)


threading.Thread(target=reader, daemon=True).start()
serve_commands(command, num(sys.argv[3]) if len(sys.argv) > 3 else 0)
