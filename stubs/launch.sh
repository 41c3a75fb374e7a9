#!/usr/bin/env bash
# Lays out a stand-in game folder and starts the launcher in it under Mono: the launcher's build,
# Game.exe built from stubs/game.c, the EasyAntiCheat folder with the setup stand-in and a
# Settings.json, a Log folder and a few game files. Windows' tools come from stubs/, first on
# PATH. Without a display it runs under Xvfb.
# Usage: stubs/launch.sh [game folder]   (default: $TMPDIR/mhautopatch-try/Game)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
game=${1:-${TMPDIR:-/tmp}/mhautopatch-try/Game}
dotnet build "$root/MHAutoPatchNet" -nologo -v q
mkdir -p "$game/EasyAntiCheat/Logs" "$game/Log" "$game/data"
cp -r "$root/MHAutoPatchNet/bin/Debug/net48/." "$game/"
gcc -O2 -o "$game/Game.exe" "$root/stubs/game.c"
cp "$root/stubs/EasyAntiCheat_Setup.exe" "$game/EasyAntiCheat/"
[ -f "$game/EasyAntiCheat/Settings.json" ] || echo '{ "productid": "stand-in-product" }' > "$game/EasyAntiCheat/Settings.json"
echo "$(date) loader started" >> "$game/EasyAntiCheat/Logs/loader.log"
echo "$(date) game log" >> "$game/Log/game.log"
[ -f "$game/data/data.pak" ] || head -c 4194304 /dev/urandom > "$game/data/data.pak"
export PATH="$root/stubs:$PATH" MONO_IOMAP=all
echo "Game folder: $game; stand-ins' state: ${MHAUTOPATCH_STUB_STATE:-${TMPDIR:-/tmp}/mhautopatch-stubs}"
if [ -n "${DISPLAY:-}" ]; then
    exec mono "$game/MHAutoPatch.exe"
else
    exec xvfb-run -a -s "-screen 0 1024x768x24" mono "$game/MHAutoPatch.exe"
fi
