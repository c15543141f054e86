"""Stand-in for one KFORCE force plate on a serial port (written from KFORCEResearch, KFORCEPlate
and TickInformation). Usage: kforce_plate.py PTY L|R

Commands (one byte each, StaticVRByteCode): N name request -> answers "KFORCEPlateL"/"KFORCEPlateR";
S starts the data flow, T stops it; F (75 Hz) and P (protocol) are logged.
While the flow runs it sends 75 frames a second, 17 bytes each:
  FF FF FE, ticks (2 bytes, 93.8 kHz counter modulo 18761, i.e. 0.010660413 ms a tick),
  rear left, rear right, front right, front left (3 bytes each, big-endian, raw = load * 10000).
The loads come from the control file plate_<side>.ctl in the working directory, read again when
it changes; loads are in the code's units (raw / 10000), an unloaded plate reads 300 a corner:
  load FL FR RL RR        e.g. "load 300 300 300 300" (default)
  sway y|x HZ AMPLITUDE   optional: the load swings between front and rear (y) or right and
                          left (x): the front (right) corners gain AMPLITUDE * sin(2 pi HZ t) in
                          all, half each, and the rear (left) ones lose as much; "sway off" ends it
"""
import math, os, select, sys, termios, time, tty

port, side = sys.argv[1], sys.argv[2]
name = b"KFORCEPlate" + side.encode()
ctl = "plate_%s.ctl" % side
TICK_MS, TICK_MOD, PERIOD = 0.010660413, 18761, 1 / 75

loads, sway, ctl_time = [300.0] * 4, None, None
if not os.path.exists(ctl):
    with open(ctl, "w") as f:
        f.write("load 300 300 300 300\n")


def read_ctl():
    global loads, sway, ctl_time
    try:
        mtime = os.stat(ctl).st_mtime_ns
    except OSError:
        return
    if mtime == ctl_time:
        return
    ctl_time, sway = mtime, None
    with open(ctl) as f:
        for words in (line.split() for line in f):
            # A line caught half written is skipped: the finished file is read on its next change.
            if words[:1] == ["load"] and len(words) == 5:
                loads = [float(v) for v in words[1:5]]
            elif words[:1] == ["sway"] and len(words) == 4:
                sway = (words[1], float(words[2]), float(words[3]))
    print("loads", loads, "sway", sway, flush=True)


def frame(now):
    fl, fr, rl, rr = loads
    if sway:
        s = sway[2] * math.sin(2 * math.pi * sway[1] * now)
        if sway[0] == "y":
            fl, fr, rl, rr = fl + s / 2, fr + s / 2, rl - s / 2, rr - s / 2
        else:
            fl, fr, rl, rr = fl - s / 2, fr + s / 2, rl - s / 2, rr + s / 2
    ticks = int(now * 1000 / TICK_MS) % TICK_MOD
    # Loads stay below 1600 so that no three bytes inside a frame read as the FF FF FE marker.
    raw = [int(round(min(max(v, 0), 1600) * 10000)) for v in (rl, rr, fr, fl)]
    return b"\xff\xff\xfe" + ticks.to_bytes(2, "big") + b"".join(v.to_bytes(3, "big") for v in raw)


fd = os.open(port, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
tty.setraw(fd, termios.TCSANOW)  # keeps what the program sent before this start
print("plate", side, "on", port, flush=True)
flowing, start, next_frame = False, time.monotonic(), time.monotonic()
while True:
    read_ctl()
    ready, _, _ = select.select([fd], [], [], max(0, next_frame - time.monotonic()) if flowing else 0.1)
    if ready:
        for b in os.read(fd, 64):
            print("received", hex(b), chr(b), flush=True)
            if b == ord("N"):
                os.write(fd, name)
            elif b == ord("S"):
                next_frame = next_frame if flowing else time.monotonic()
                flowing = True
            elif b == ord("T"):
                flowing = False
    if flowing and time.monotonic() >= next_frame:
        try:
            os.write(fd, frame(time.monotonic() - start))
        except BlockingIOError:  # nobody reads the port: the frame is lost, as on a serial line
            pass
        next_frame = max(next_frame + PERIOD, time.monotonic() - PERIOD)
