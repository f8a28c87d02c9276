# Sourced by start.sh and test.sh. With no sound card (/dev/snd absent) OpenAL gets a stand-in
# device: PulseAudio with a null sink where PulseAudio is installed (it plays in real time), else
# ALSA's null device (alsa-null.conf), which takes sound as fast as it comes, so that OpenAL's mixer
# never rests and every sound call waits on it.
if [ ! -e /dev/snd ]; then
    export ALSA_CONFIG_PATH="$PWD/alsa-null.conf"
    if command -v pulseaudio >/dev/null && ! pactl info >/dev/null 2>&1; then
        pulseaudio -n --daemonize=yes --exit-idle-time=-1 \
            --load="module-null-sink sink_name=silence" --load=module-native-protocol-unix 2>/dev/null || true
    fi
fi
