"""Shared by the serial device stand-ins in this folder (not a device itself): opens the device end of a
socat pty pair (`socat pty,link=COM3,raw,echo=0 pty,link=COM3.dev,raw,echo=0` gives the program COM3 and
the stand-in COM3.dev), and hands each command line typed on stdin, or sent to a control TCP port on
127.0.0.1, to the device; the device's answer goes back the same way."""
import os, socket, sys, threading, tty


def open_port(path):
    fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
    tty.setraw(fd)
    return fd


def num(s):
    return int(s, 0)


def show(bs):
    return " ".join(str(b) for b in bs)


def log(*parts):
    print(*parts, flush=True)


def serve_commands(handle, port):
    """handle(words) -> reply text; blocks for ever."""
    def run(line):
        words = line.split()
        if not words:
            return ""
        try:
            return handle(words)
        except Exception as e:  # a bad command line is answered, not fatal
            return "error: %s" % e

    def client(conn):
        with conn, conn.makefile("rw") as f:
            for line in f:
                f.write(run(line) + "\n")
                f.flush()

    def listen():
        srv = socket.socket()
        srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        srv.bind(("127.0.0.1", port))
        srv.listen()
        while True:
            threading.Thread(target=client, args=(srv.accept()[0],), daemon=True).start()

    if port:
        threading.Thread(target=listen, daemon=True).start()
        log("control port 127.0.0.1:%d" % port)
    for line in sys.stdin:
        log(run(line))
    threading.Event().wait()  # stdin closed (a background run): keep serving the control port
