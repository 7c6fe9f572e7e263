#!/bin/sh
# Builds the stand-ins emailrelay.exe and libuser32.so into the folder given.
set -e
cc -o "$1/emailrelay.exe" "$(dirname "$0")/emailrelay.c"
cc -shared -fPIC -o "$1/libuser32.so" "$(dirname "$0")/user32.c"
