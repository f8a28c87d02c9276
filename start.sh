#!/bin/sh
# Builds the game and starts it from its output folder, where Content/ lies (see README.md).
# With no sound card (/dev/snd absent) OpenAL is handed ALSA's null device.
set -e
cd "$(dirname "$0")"
[ -e /dev/snd ] || export ALSA_CONFIG_PATH="$PWD/alsa-null.conf"
dotnet build 002_Fly/Fly.csproj -c Release -nologo -v q
cd 002_Fly/bin/Release/net10.0
exec dotnet Fly.dll "$@"
