"""Stand-in for the MotionVR platform controller on its serial line (COM8). It reads the 14-byte
frames DynamicPlatformDevice_MotionVR writes, checks them and reports each one it decodes:
  AA 01 04 Sh Sl 00 00 00 00 00 Ch Cl 55 00   speed: S/65535 of full speed
  AA 02 1h 1l 2h 2l 3h 3l 4h 4l Ch Cl 55 00   cylinders 1..4: value/65535 of a 0.2 m stroke
C is the CRC-16 XMODEM of the bytes before it. As the code's signs have it, pitching forward
shortens cylinders 1 and 2 (the front pair) and rolling right shortens 1 and 4.
Report (stdout): "#<frame> speed <S> = <fraction>" and "#<frame> cylinders <1> <2> <3> <4> =
<metres...> m", a line when a frame differs from the one before (the frame number counts the
repeats); "bad crc ..." or "bad frame ..." for a frame that fails its check. The controller
sends nothing back, so there is no control file. Usage: motionvr.py PTY"""
import os, sys, termios, tty

def crc16_xmodem(data):
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021 if crc & 0x8000 else crc << 1) & 0xFFFF
    return crc

def decode(frame):
    """The report line of a 14-byte frame, or an error line."""
    if frame[12:14] != b'\x55\x00':
        return 'bad frame ' + frame.hex(' ')
    if crc16_xmodem(frame[:10]) != int.from_bytes(frame[10:12], 'big'):
        return 'bad crc ' + frame.hex(' ')
    words = [int.from_bytes(frame[i:i + 2], 'big') for i in range(2, 10, 2)]
    if frame[1] == 1:
        return 'speed %d = %.4f' % (int.from_bytes(frame[3:5], 'big'), int.from_bytes(frame[3:5], 'big') / 65535)
    if frame[1] == 2:
        return 'cylinders %d %d %d %d = ' % tuple(words) + ' '.join('%.4f' % (w / 65535 * 0.2) for w in words) + ' m'
    return 'bad frame ' + frame.hex(' ')

def main():
    fd = os.open(sys.argv[1], os.O_RDWR | os.O_NOCTTY)
    tty.setraw(fd, termios.TCSANOW)
    buffer, count, last = b'', 0, None
    print('motionvr: listening on', sys.argv[1])
    while True:
        data = os.read(fd, 256)
        if not data:
            break
        buffer += data
        while len(buffer) >= 14:
            start = buffer.find(b'\xAA')
            if start < 0:
                buffer = b''
                break
            buffer = buffer[start:]
            if len(buffer) < 14:
                break
            line = decode(buffer[:14])
            if line.startswith('bad'):
                print(line)
                buffer = buffer[1:]
                continue
            buffer = buffer[14:]
            count += 1
            if line != last:
                print('#%d %s' % (count, line))
                last = line

if __name__ == '__main__':
    main()
