#!/usr/bin/env bash
# Prepares an app folder laid out like a Windows build of the program (shared/DESIGN.md) and
# starts the program in it; the user's mouse and keyboard are typed on standard input (README).
# Usage: ./play.sh [APP_FOLDER]   (default: ./app); build first with `dotnet build Game.sln`.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mkdir -p "${1:-$here/app}" && cd "${1:-$here/app}" && pwd)
mkdir -p "$dir"/Game_Data/StreamingAssets/ffmpeg "$dir"/YOUR_RECORD "$dir"/YOUR_RESOURCES/{IMAGES,SOUNDS,BGM} \
         "$dir"/EyeMoTMouse "$dir"/GraidingCard_Wpf
cp -r "$here"/host/bin/Debug/. "$dir"/
cp "$here"/stubs/EyeMoTMouse/bin/Debug/EyeMoTMouse.exe "$dir"/EyeMoTMouse/
cp "$here"/stubs/GraidingCard_Wpf/bin/Debug/GraidingCard_Wpf.exe "$dir"/GraidingCard_Wpf/
ln -sf "$(command -v ffmpeg)" "$dir"/Game_Data/StreamingAssets/ffmpeg/ffmpeg.exe
cd "$dir"
export MONO_IOMAP=all LD_PRELOAD="$dir/libwin32.so" PATH="$here/stubs/ping:$PATH"
# An X display for the recorder's screen copy: a virtual one (Xvfb, on a free display number it
# picks itself) of the screen's size, unless one is set; it ends with the program.
if [ -n "${DISPLAY:-}" ]; then exec mono Game.exe; fi
fifo=$(mktemp -u) && mkfifo "$fifo"
Xvfb -displayfd 3 -nolisten tcp -screen 0 "${SCREEN_WIDTH:-1920}x${SCREEN_HEIGHT:-1080}x24" 3>"$fifo" >/dev/null 2>&1 &
xvfb=$!
read -r display < "$fifo"; rm -f "$fifo"
trap 'kill $xvfb 2>/dev/null' EXIT
DISPLAY=:$display mono Game.exe
