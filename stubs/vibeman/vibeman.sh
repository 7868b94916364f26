#!/usr/bin/env bash
# Plain stand-in of the vibration device ("vibeman") on a serial port: a pseudo-terminal made
# by socat and linked as a serial device name that SerialPort.GetPortNames lists. In mode beta2
# it answers the probe "areyouvibeman" with "iamvibeman2-<version>"; in mode beta1 it sends
# comma lines as the first device did. It logs every line it gets to vibeman.log beside this
# script, or to $VIBEMAN_LOG.
# Usage: vibeman.sh [beta1|beta2] [version] [device]   (default: beta2 8 /dev/ttyUSB9); as root.
set -u
mode=${1:-beta2} version=${2:-8} device=${3:-/dev/ttyUSB9}
here=$(cd "$(dirname "$0")" && pwd)
export VIBEMAN_MODE=$mode VIBEMAN_VERSION=$version VIBEMAN_LOG=${VIBEMAN_LOG:-$here/vibeman.log}
exec socat pty,raw,echo=0,link="$device" EXEC:"$here/vibeman-device.sh"
