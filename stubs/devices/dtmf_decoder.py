#!/usr/bin/env python3
"""Stand-in for the DTMF decoder on the telephone line (the station's spDTMF): it sends the tones it hears
as ASCII characters 0-9 * #, and prints anything the station sends.
Commands (stdin or --control port): tones DIGITS (the keys the called resident presses, e.g. tones 9 or
tones 12#).
Usage: dtmf_decoder.py COM8.dev [--control PORT]"""
import os, sys, threading, time
from common import open_port, num, log, serve_commands

fd = open_port(sys.argv[1])


def reader():
    while True:
        try:
            data = os.read(fd, 256)
        except OSError:
            time.sleep(0.2)
            continue
        log("<- station: %r" % data)


def control(w):
    if w[0] == "tones" and len(w) > 1 and all(c in "0123456789*#ABCD" for c in w[1]):
        os.write(fd, w[1].encode("ascii"))
        return "-> station: tones " + w[1]
    return "unknown command " + " ".join(w)


threading.Thread(target=reader, daemon=True).start()
serve_commands(control, num(sys.argv[3]) if len(sys.argv) > 3 else 0)
