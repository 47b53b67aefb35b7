#!/bin/bash
# periph area setup (idempotent, run as root by stubs/setup.sh).
# 1. socat: the scale's stand-in (RalsaZo ScaleDevice) talks to the program over a pseudo-terminal pair made by socat.
# 2. Mono 6.8's SerialPort sets DTR/RTS when it opens a port; on a pseudo-terminal TIOCMGET fails with ENOTTY on
#    kernels >= 5.13 and Mono 6.8 only tolerates EINVAL (later Mono tolerates both), so SerialPort cannot open a
#    pty. A one-function library with the later set_signal is mapped over MonoPosixHelper's set_signal.
set -e
if ! command -v socat >/dev/null 2>&1; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y socat
fi

SHIM_DIR=/usr/local/lib/ralsazo
SHIM=$SHIM_DIR/libmonoserialpty.so
if [ ! -f "$SHIM" ]; then
    command -v gcc >/dev/null 2>&1 || DEBIAN_FRONTEND=noninteractive apt-get install -y gcc
    mkdir -p "$SHIM_DIR"
    cat > "$SHIM_DIR/monoserialpty.c" <<'CEOF'
#include <errno.h>
#include <sys/ioctl.h>
#include <termios.h>

/* Mono's SerialSignal: Cd = 1, Cts = 2, Dsr = 4, Dtr = 8, Rts = 16 */
static int signal_code(int signal)
{
    switch (signal) {
    case 1: return TIOCM_CAR;
    case 2: return TIOCM_CTS;
    case 4: return TIOCM_DSR;
    case 8: return TIOCM_DTR;
    case 16: return TIOCM_RTS;
    default: return 0;
    }
}

int set_signal(int fd, int signal, int value)
{
    int signals, expected = signal_code(signal), activated;
    if (ioctl(fd, TIOCMGET, &signals) == -1)
        return (errno == EINVAL || errno == ENOTTY) ? 1 : -1;
    activated = (signals & expected) != 0;
    if (activated == (value != 0))
        return 1;
    if (value) signals |= expected; else signals &= ~expected;
    return ioctl(fd, TIOCMSET, &signals) == -1 ? -1 : 1;
}
CEOF
    gcc -shared -fPIC -O2 -o "$SHIM" "$SHIM_DIR/monoserialpty.c"
fi

MONO_CONFIG=/etc/mono/config
if ! grep -q "libmonoserialpty.so" "$MONO_CONFIG"; then
    # Mono reads its map entries in reverse: this block goes before the MonoPosixHelper line, so the
    # set_signal entry is looked up before the library-wide one.
    sed -i "s#^\(\s*\)<dllmap dll=\"MonoPosixHelper\"#\1<dllmap dll=\"MonoPosixHelper\" os=\"!windows\">\n\1\t<dllentry dll=\"$SHIM\" name=\"set_signal\" target=\"set_signal\"/>\n\1</dllmap>\n\1<dllmap dll=\"MonoPosixHelper\"#" "$MONO_CONFIG"
fi
