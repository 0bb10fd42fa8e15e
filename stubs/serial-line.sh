#!/usr/bin/env bash
# A serial line for the POS terminal stand-in: a pty pair made by socat, its ends $PCPOS_PC_END (the
# port that PCPOS opens) and $PCPOS_POS_END (the terminal's), in $PCPOS_LINE_DIR (a new folder when unset).
# Runs the given command with both ends in its environment and ptyioctl.so preloaded, and answers its exit code.
set -eu
[ $# -gt 0 ] || { echo "usage: $0 command [args...]" >&2; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
dir=${PCPOS_LINE_DIR:-$(mktemp -d)}
mkdir -p "$dir"
gcc -shared -fPIC -o "$dir/ptyioctl.so" "$here/ptyioctl.c" -ldl
socat pty,raw,echo=0,link="$dir/pc" pty,raw,echo=0,link="$dir/pos" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null || true' EXIT
for _ in $(seq 50); do [ -e "$dir/pc" ] && [ -e "$dir/pos" ] && break; sleep 0.1; done
export PCPOS_PC_END="$dir/pc" PCPOS_POS_END="$dir/pos" LD_PRELOAD="$dir/ptyioctl.so${LD_PRELOAD:+:$LD_PRELOAD}"
"$@"
