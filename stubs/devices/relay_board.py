#!/usr/bin/env python3
"""Stand-in for the serial relay boards that release doors for TT33 calls (up to 16 boards on one port).
Frames both ways are 8 bytes: [FF][2 set | 3 query][board + 16][relays 1-8][9-16][17-24][25-32][chk],
bit n-1 of a relay byte is relay n, chk = 255 - (sum of bytes 1..6) % 256. A set frame switches the board's
relays; a query is answered with the board's relay states in the same framing. It prints every frame.
Commands (stdin or --control port): on BOARD RELAY.. | off BOARD RELAY.. (switch by hand, e.g. to see the
hub switch left-on relays off when it opens the port) | state.
Usage: relay_board.py COM5.dev [--control PORT]"""
import os, sys, threading, time
from common import open_port, num, show, log, serve_commands

fd = open_port(sys.argv[1])
boards = {}  # board address (0-15) -> 32-bit relay mask


def frame(kind, board, mask):
    b = [0xFF, kind, board + 16] + [(mask >> s) & 0xFF for s in (0, 8, 16, 24)]
    return bytes(b + [255 - sum(b[1:]) % 256])


def on(mask):
    return ",".join(str(r + 1) for r in range(32) if mask >> r & 1) or "none"


def handle(f):
    board, mask = f[2] - 16 if f[2] > 15 else f[2], f[3] | f[4] << 8 | f[5] << 16 | f[6] << 24
    ok = "" if f[7] == 255 - sum(f[1:7]) % 256 else " (bad checksum)"
    if f[1] == 2:
        boards[board] = mask
        log("<- hub: set board %d relays on: %s%s  [%s]" % (board, on(mask), ok, show(f)))
    elif f[1] == 3:
        log("<- hub: query board %d%s  [%s]" % (board, ok, show(f)))
        reply = frame(3, board, boards.get(board, 0))
        os.write(fd, reply)
        log("-> hub: board %d relays on: %s  [%s]" % (board, on(boards.get(board, 0)), show(reply)))
    else:
        log("<- hub: unknown frame [%s]" % show(f))


def reader():
    buf = b""
    while True:
        try:
            buf += os.read(fd, 64)
        except OSError:
            time.sleep(0.2)
            continue
        while len(buf) >= 8:
            if buf[0] != 0xFF:
                buf = buf[1:]
                continue
            handle(buf[:8])
            buf = buf[8:]


def command(w):
    if w[0] in ("on", "off"):
        board = num(w[1])
        for r in w[2:]:
            bit = 1 << (num(r) - 1)
            boards[board] = boards.get(board, 0) | bit if w[0] == "on" else boards.get(board, 0) & ~bit
        return "board %d relays on: %s" % (board, on(boards.get(board, 0)))
    if w[0] == "state":
        return "; ".join("board %d: %s" % (b, on(m)) for b, m in sorted(boards.items())) or "all off"
    return "unknown command " + w[0]


threading.Thread(target=reader, daemon=True).start()
serve_commands(command, num(sys.argv[3]) if len(sys.argv) > 3 else 0)
