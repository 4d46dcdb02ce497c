#!/usr/bin/env python3
"""Stand-in for the mail server (Settings.emailServer; the hub sends on port 25): a local SMTP sink on
127.0.0.1 that accepts every message, prints envelope and headers, and saves each mail as a .eml file.
It takes AUTH LOGIN/PLAIN (any account) and offers no TLS.
Usage: smtp_sink.py [PORT (default 25)] [FOLDER (default ./mail)]"""
import os, socketserver, sys, time

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 25
FOLDER = sys.argv[2] if len(sys.argv) > 2 else "mail"


class Session(socketserver.StreamRequestHandler):
    def say(self, text):
        self.wfile.write((text + "\r\n").encode())

    def handle(self):
        self.say("220 127.0.0.1 SMTP sink")
        sender, rcpts = "", []
        while True:
            line = self.rfile.readline().decode("latin-1").rstrip("\r\n")
            if not line:
                return
            verb = line[:4].upper()
            if verb in ("HELO", "EHLO"):
                self.say("250-127.0.0.1\r\n250 AUTH LOGIN PLAIN" if verb == "EHLO" else "250 127.0.0.1")
            elif verb == "AUTH":
                if line.upper().startswith("AUTH LOGIN"):
                    for prompt in ("VXNlcm5hbWU6", "UGFzc3dvcmQ6")[len(line.split()) - 2:]:
                        self.say("334 " + prompt)
                        self.rfile.readline()
                elif len(line.split()) == 2:  # AUTH PLAIN with the credentials on the next line
                    self.say("334 ")
                    self.rfile.readline()
                self.say("235 accepted")
            elif verb == "MAIL":
                sender, rcpts = line[10:].strip(), []
                self.say("250 ok")
            elif verb == "RCPT":
                rcpts.append(line[8:].strip())
                self.say("250 ok")
            elif verb == "DATA":
                self.say("354 end with .")
                lines = []
                while True:
                    l = self.rfile.readline().decode("utf-8", "replace")
                    if l.rstrip("\r\n") == "." or not l:
                        break
                    lines.append(l[1:] if l.startswith("..") else l)
                os.makedirs(FOLDER, exist_ok=True)
                name = os.path.join(FOLDER, "%d-%d.eml" % (time.time() * 1000, os.getpid()))
                with open(name, "w") as f:
                    f.writelines(lines)
                heads = [l.rstrip() for l in lines[:lines.index("\r\n")] if l[:1] not in " \t"] if "\r\n" in lines else []
                print("mail from %s to %s saved %s" % (sender, ", ".join(rcpts), name), flush=True)
                for h in heads:
                    if h.split(":")[0].lower() in ("from", "to", "subject", "bcc"):
                        print("  " + h, flush=True)
                self.say("250 queued")
            elif verb == "QUIT":
                self.say("221 bye")
                return
            else:
                self.say("250 ok")


socketserver.ThreadingTCPServer.allow_reuse_address = True
print("SMTP sink on 127.0.0.1:%d, saving to %s" % (PORT, FOLDER), flush=True)
socketserver.ThreadingTCPServer(("127.0.0.1", PORT), Session).serve_forever()
