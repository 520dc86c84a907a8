#!/bin/sh
# Checks by hand (not in CI) the stand-ins for the Win32 DLLs and the running game: builds them,
# starts the game stand-in as "anstoss2" with sample-minimal.txt, and runs check.cs under Mono.
set -e
cd "$(dirname "$0")"
make -s
B=$PWD/build
# A hard link, not a symlink: Mono names a process after its executable's path (/proc/PID/exe).
ln -f "$B/game" "$B/anstoss2"
"$B/anstoss2" sample-minimal.txt 2>"$B/game.log" &
PID=$!
trap 'kill $PID 2>/dev/null; wait $PID' EXIT
until grep -q ready "$B/game.log"; do kill -0 $PID; sleep 0.1; done
mcs -nologo -out:"$B/check.exe" check.cs
MONO_CONFIG="$B/mono.config" mono "$B/check.exe" anstoss2 $PID
