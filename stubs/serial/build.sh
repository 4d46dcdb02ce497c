#!/bin/sh
# Builds ptyshim.so (LD_PRELOAD library answering the modem-line ioctls on a pty) beside this script.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl
