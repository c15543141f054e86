#!/usr/bin/env bash
# Stand-in for the hardware: virtual serial ports (socat pty pairs) with an emulator on the far
# end of each. The program's end is /dev/ttyUSB_COM<n>; the emulator's end is $DEVICES_DIR/COM<n>.
#   devices.sh start DEVICE...   plates (COM3 left, COM4 right), motionvr (COM8), scn6 (COM9),
#                                forceseat (a process named ForceSeatPM, no port)
#   devices.sh stop [DEVICE...]  stops emulators and ports (all when none is named)
#   devices.sh kill|revive EMULATOR   stops or restarts one emulator, keeping its port
#   devices.sh shim              builds the LD_PRELOAD shim and prints its path
#   devices.sh run [DEVICE...] -- COMMAND...   starts the devices, runs the command with the shim
#                                preloaded, then stops them
# Emulators: plate_L, plate_R, motionvr, scn6; each logs to $DEVICES_DIR/<emulator>.log.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dir=${DEVICES_DIR:-/tmp/vdevices}
mkdir -p "$dir"

ports_of() {
  case $1 in
    plates) echo "3:plate_L 4:plate_R" ;;
    motionvr) echo "8:motionvr" ;;
    scn6) echo "9:scn6" ;;
    *) echo "unknown device $1" >&2; exit 2 ;;
  esac
}

emulator() { # name port
  case $1 in
    plate_L) echo "kforce_plate.py $dir/COM$2 L" ;;
    plate_R) echo "kforce_plate.py $dir/COM$2 R" ;;
    *) echo "$1.py $dir/COM$2" ;;
  esac
}

start_emulator() { # name port
  local cmd; cmd=$(emulator "$1" "$2")
  (cd "$dir" && exec python3 -u "$here"/$cmd >>"$dir/$1.log" 2>&1) &
  echo $! >"$dir/$1.pid"
  echo "$2" >"$dir/$1.port"
  # Returns once the emulator holds its end open: what is sent before would be lost.
  local pty; pty=$(readlink -f "$dir/COM$2")
  for _ in $(seq 100); do readlink /proc/$!/fd/* 2>/dev/null | grep -qx "$pty" && break; sleep 0.05; done
}

stop_pid() {
  [ -f "$1" ] && kill "$(cat "$1")" 2>/dev/null || true
  rm -f "$1"
}

# The motion system's ForceSeatPM: Mono names a process after its executable file, so a copy of
# sleep runs under that name, its parent shell waiting so that it ends without a zombie.
forceseat() { # start|stop
  stop_pid "$dir/ForceSeatPM.pid"
  [ "$1" = stop ] || { rm -f "$dir/ForceSeatPM"; cp "$(command -v sleep)" "$dir/ForceSeatPM"; ("$dir/ForceSeatPM" infinity & echo $! >"$dir/ForceSeatPM.pid"; wait) & }
}

case ${1:-} in
  shim)
    [ "$dir/ptyshim.so" -nt "$here/ptyshim.c" ] || gcc -shared -fPIC -O2 -o "$dir/ptyshim.so" "$here/ptyshim.c" -ldl
    echo "$dir/ptyshim.so" ;;
  start)
    shift
    for device in "$@"; do
      [ "$device" != forceseat ] || { forceseat start; continue; }
      for entry in $(ports_of "$device"); do
        port=${entry%%:*}; name=${entry#*:}
        stop_pid "$dir/$name.pid"; stop_pid "$dir/COM$port.pid"
        socat pty,raw,echo=0,link=/dev/ttyUSB_COM$port pty,raw,echo=0,link="$dir/COM$port" &
        echo $! >"$dir/COM$port.pid"
        for _ in $(seq 50); do [ -e "$dir/COM$port" ] && [ -e /dev/ttyUSB_COM$port ] && break; sleep 0.1; done
        : >"$dir/$name.log"; rm -f "$dir/$name.ctl" "$dir/$name.state"
        start_emulator "$name" "$port"
      done
    done ;;
  stop)
    shift
    devices=${*:-plates motionvr scn6 forceseat}
    for device in $devices; do
      [ "$device" != forceseat ] || { forceseat stop; continue; }
      for entry in $(ports_of "$device"); do
        port=${entry%%:*}; name=${entry#*:}
        stop_pid "$dir/$name.pid"; stop_pid "$dir/COM$port.pid"
        rm -f /dev/ttyUSB_COM$port "$dir/COM$port" "$dir/$name.port"
      done
    done ;;
  run)
    shift; devices=()
    while [ "$1" != -- ]; do devices+=("$1"); shift; done; shift
    shim=$("$0" shim)
    [ ${#devices[@]} -eq 0 ] || "$0" start "${devices[@]}"
    trap '"$0" stop ${devices[*]:-plates}' EXIT
    LD_PRELOAD=$shim MONO_IOMAP=all "$@" ;;
  kill) stop_pid "$dir/$2.pid" ;;
  revive) start_emulator "$2" "$(cat "$dir/$2.port")" ;;
  *) sed -n '2,11p' "$0"; exit 2 ;;
esac
