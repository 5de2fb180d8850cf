#!/usr/bin/env bash
# Starts and stops the simulated MCV drive (stubs/Drive, a stand-in for the device) on a virtual
# serial line: socat makes a pty pair whose tool end is linked as PORT, a /dev/ttyUSB name that
# Mono's SerialPort lists (run as root); the drive answers on the other end, with the pty shim
# (stubs/ptyshim, built beside Drive.exe) preloaded. Build first: dotnet build MCV.sln
#
#   stubs/drive.sh start [PORT [ADDRESS [VERSION]]] [--hmi]   defaults: /dev/ttyUSB9 54 251
#   stubs/drive.sh stop [PORT]
#
# start prints the LD_PRELOAD setting that the tool needs to open PORT.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
bin="$here/Drive/bin/${CONFIGURATION:-Debug}/net48"
command="${1:-}"
[ $# -gt 0 ] && shift
port=/dev/ttyUSB9
if [ $# -gt 0 ] && [[ $1 != --* ]]; then
	port=$1
	shift
fi
state="/tmp/mcv-drive-$(basename "$port")"

case "$command" in
start)
	[ -f "$bin/Drive.exe" ] || { echo "No $bin/Drive.exe: build first (dotnet build MCV.sln)" >&2; exit 1; }
	"$0" stop "$port"
	socat pty,raw,echo=0,ignoreeof,link="$port" pty,raw,echo=0,ignoreeof,link="$state.pty" &
	echo $! > "$state.pid"
	for _ in $(seq 50); do
		[ -e "$port" ] && [ -e "$state.pty" ] && break
		sleep 0.1
	done
	LD_PRELOAD="$bin/ptyshim.so" mono "$bin/Drive.exe" "$state.pty" "$@" > "$state.log" 2>&1 &
	echo $! >> "$state.pid"
	for _ in $(seq 50); do
		[ -s "$state.log" ] && break
		sleep 0.1
	done
	cat "$state.log"
	kill -0 $(cat "$state.pid") 2>/dev/null || { "$0" stop "$port"; exit 1; }
	echo "Tool: LD_PRELOAD=$bin/ptyshim.so, port $port; stop with: $0 stop $port"
	;;
stop)
	if [ -f "$state.pid" ]; then
		kill $(cat "$state.pid") 2>/dev/null || true
		rm -f "$state.pid"
	fi
	;;
*)
	sed -n '2,10p' "$0" >&2
	exit 2
	;;
esac
