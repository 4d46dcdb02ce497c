#!/usr/bin/env python3
"""Stand-in for the devices the hub only writes to: the pager encoder (frames
STX capcode "A14" CR message CR ETX chk(3) CR ESC "PG1" CR, chk = (31 + sum of capcode "A14" message)
% 4096 as three digits '0'+d) and the central-station dialer (SD ACT: suite CR "Zone #"zone CR;
AP15: "D"phone CR "S"suite CR "G"). It prints what arrives; pager frames are decoded and their checksum
checked. Usage: serial_listener.py COM4.dev"""
import os, select, sys, time
from common import open_port, log

fd = open_port(sys.argv[1])
buf = ""
while True:
    try:
        data = os.read(fd, 1024)
        while select.select([fd], [], [], 0.3)[0]:  # take the rest of a write
            data += os.read(fd, 1024)
    except OSError:
        time.sleep(0.2)
        continue
    buf += data.decode("latin-1")
    while "\x02" in buf and "PG1\r" in buf:
        start, end = buf.index("\x02"), buf.index("PG1\r") + 4
        head, _, rest = buf[start + 1:end].partition("\r")
        msg, _, tail = rest.partition("\r\x03")
        capcode = head[:-3] if head.endswith("A14") else head
        chk = "".join(chr(0x30 + int(c, 16)) for c in "%03X" % ((31 + sum(map(ord, head + msg))) % 4096))
        log("page capcode=%s message=%r checksum %s" % (capcode, msg, "ok" if tail[:3] == chk else "BAD " + tail[:3]))
        buf = buf[:start] + buf[end:]
    if buf and "\x02" not in buf:
        log("text:", repr(buf))
        buf = ""
