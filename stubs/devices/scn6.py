"""Stand-in for the SCN6 surge actuator controller, on the far end of the virtual port COM9.
Written from SCN6_SocketCommunication (src/Solvira/Device/Platform/Internal/MotionVRPlus): one ASCII
command line, one reply line "OK <command> POS <position>" (or "ERR <command>" when refused):
  INIT | SPEED <n> (100..7500 counts/s) | MOVE <n> (-7000..0 counts, 0 home) | STOP | CLOSE <0|1>
The simulated actuator moves toward the last MOVE target at the last SPEED; STOP and CLOSE hold it
where it is. Reports on stdout each line received with its reply (before sending it), and the
position while it moves.
Control file ./scn6.ctl (cwd is $DEVICES_DIR): "refuse" answers ERR to every command, "answer" (or
no file) answers normally. Position, target and speed are kept in ./scn6.state, so a revived
emulator finds the actuator where the lost link left it (devices.sh start removes it).
usage: scn6.py PTY"""
import os, select, sys, termios, time, tty

fd = os.open(sys.argv[1], os.O_RDWR | os.O_NOCTTY)
tty.setraw(fd)
try:
    pos, target, speed = (float(x) for x in open("scn6.state").read().split())
    termios.tcflush(fd, termios.TCIFLUSH)  # revived: what was sent to the lost link is gone
except (OSError, ValueError):
    pos, target, speed = 0.0, 0.0, 100.0


def save():
    open("scn6.state", "w").write("%d %d %d\n" % (pos, target, speed))


def answer(line):
    global target, speed
    words = line.split()
    refuse = os.path.exists("scn6.ctl") and open("scn6.ctl").read().strip() == "refuse"
    try:
        if refuse:
            raise ValueError
        if words == ["INIT"] or words == ["STOP"] or words[0] == "CLOSE" and words[1:] in (["0"], ["1"]):
            target = pos
        elif words[0] == "SPEED" and 100 <= int(words[1]) <= 7500 and len(words) == 2:
            speed = int(words[1])
        elif words[0] == "MOVE" and -7000 <= int(words[1]) <= 0 and len(words) == 2:
            target = int(words[1])
        else:
            raise ValueError
        save()
        return "OK %s POS %d" % (line, pos)
    except (ValueError, IndexError):
        return "ERR " + line


buf, last, shown = b"", time.time(), 0.0
while True:
    if select.select([fd], [], [], 0.05)[0]:
        data = os.read(fd, 256)
        if not data:  # the port is gone
            break
        buf += data
    now = time.time()
    if pos != target:
        step = speed * (now - last)
        pos = target if abs(target - pos) <= step else pos + step * (1 if target > pos else -1)
        if pos == target or now - shown >= 0.5:
            print("position %d target %d speed %d" % (pos, target, speed) + (" reached" if pos == target else ""))
            save()
            shown = now
    last = now
    while b"\n" in buf:
        line, buf = buf.split(b"\n", 1)
        line = line.decode(errors="replace").strip()
        if line:
            reply = answer(line)
            print("received %s -> %s" % (line, reply))
            os.write(fd, (reply + "\n").encode())
