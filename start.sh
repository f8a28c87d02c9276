#!/bin/sh
# Builds the game and starts it from its output folder, where Content/ lies (see README.md).
# With no sound card, sound.sh gives OpenAL a stand-in device.
set -e
cd "$(dirname "$0")"
. ./sound.sh
dotnet build 002_Fly/Fly.csproj -c Release -nologo -v q
cd 002_Fly/bin/Release/net10.0
exec dotnet Fly.dll "$@"
