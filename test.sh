#!/bin/sh
# Builds everything and runs the tests; the game's tests need a display, so with none set they
# run under Xvfb. With no sound card, sound.sh gives OpenAL a stand-in device.
set -e
cd "$(dirname "$0")"
. ./sound.sh
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1280x800x24" dotnet test tests/Fly.Tests.csproj "$@"
fi
exec dotnet test tests/Fly.Tests.csproj "$@"
