#!/bin/bash
# Builds the program, makes the stand-in simulator folder (first time only) and starts the program
# under Mono on it, with the stand-in servers running in the background until the program ends.
# Everything the run writes besides the program's own data (beside the exe) goes to .run/: the
# simulator folder, the Mono registry, the last sound played (EVP_SOUND_OUT), what was handed to
# the desktop opener (EVP_OPENED_LOG), the upload server's requests (ModReqData.xml) and the
# servers' output (servers.log).
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo EditVoicepack/EditVoicepack.csproj
dotnet build -v q -nologo stubs/UpdateServer/UpdateServer.csproj
dotnet build -v q -nologo stubs/UploadServer/UploadServer.csproj
mkdir -p .run
if [ ! -d .run/fs ]; then
	python3 stubs/make_simulator.py "$PWD/.run/fs" "$PWD/.run/registry"
fi
# Mono's file dialogs open in the Desktop folder and refuse a typed file name when it is missing.
[ -n "${XDG_DESKTOP_DIR:-}" ] || mkdir -p "$HOME/Desktop"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$PWD/.run/registry"
export EVP_SOUND_OUT="$PWD/.run/last-sound.wav"
export EVP_OPENED_LOG="$PWD/.run/opened.log"
export PATH="$PWD/stubs/bin:$PATH"
servers=""
mono stubs/UpdateServer/bin/Debug/net48/UpdateServer.exe 18731 >> .run/servers.log 2>&1 &
servers="$servers $!"
mono stubs/UploadServer/bin/Debug/net48/UploadServer.exe 18732 .run/ModReqData.xml >> .run/servers.log 2>&1 &
servers="$servers $!"
trap 'kill $servers' EXIT
mono EditVoicepack/bin/Debug/net48/EditVoicepack.exe "$@"
