#!/usr/bin/env bash
# Stand-in for the vendor's GC553 flashing tool. Started in its own folder with the firmware file
# name; flashes the first camera of UVC_DEVICES that is in ISP mode (unit 11 byte 0 is 80) by
# copying the firmware into the camera's folder as "firmware", in four chunks.
shopt -s nullglob
camera=""
for folder in "${UVC_DEVICES:-/nonexistent}"/*/; do
    read -r mode _ 2>/dev/null < "$folder/11" || continue
    if [ "$mode" = 80 ]; then
        camera=$folder
        break
    fi
done
if [ -z "$camera" ]; then
    echo "Cannot find device"
    exit 1
fi
if [ ! -f "$1" ]; then
    echo "Burn failed: no firmware"
    exit 1
fi
size=$(stat -c %s "$1")
chunk=$(( (size + 3) / 4 ))
: > "$camera/firmware"
for part in 0 1 2 3; do
    dd if="$1" bs="$chunk" skip="$part" count=1 status=none >> "$camera/firmware"
    echo "progress:$(( $(stat -c %s "$camera/firmware") * 100 / size ))"
done
echo "Burn pass"
