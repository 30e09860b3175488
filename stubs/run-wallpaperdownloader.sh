#!/usr/bin/env bash
# Starts WallpaperDownloader against the stand-ins in stubs/: the feed stand-in on 127.0.0.1:PORT
# (FEED_PORT, 8765 unless set), which the program reaches as its HTTP proxy, and the desktop
# stand-in, which the build makes beside the program. Arguments go to the program (-minimized).
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${FEED_PORT:-8765}
dotnet build 002_WallpaperDownloader/WallpaperDownloader.csproj -v q -nologo
python3 stubs/feedserver/feedserver.py --port "$PORT" &
FEED=$!
trap 'kill $FEED' EXIT
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\Software\\WallpaperDownloader\", \"ProxySetting\", 1); Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\Software\\WallpaperDownloader\", \"ProxyAddress\", \"127.0.0.1:$PORT\");"
mono 002_WallpaperDownloader/bin/Debug/net48/WallpaperDownloader.exe "$@"
