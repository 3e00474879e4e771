#!/usr/bin/env bash
# ImGui.NET's Linux cimgui asks for glibc 2.38 (__isoc23_sscanf and a newer fmodf), so it can't load
# on an older glibc (Debian 12 has 2.36). In the build output folder given, this points those two
# needs at the older glibc and gives __isoc23_sscanf from a small library beside it.
set -e
dir=$1
lib="$dir/libcimgui.so"
[ -f "$lib" ] || exit 0
objdump -T "$lib" | grep -q 'GLIBC_2\.38' || exit 0
ldd --version | head -n 1 | grep -qE ' 2\.(3[89]|[4-9][0-9])$' && exit 0
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o "$dir/libcimgui_glibc.so" "$here/isoc23.c"
patchelf --clear-symbol-version fmodf "$lib"
patchelf --clear-symbol-version __isoc23_sscanf "$lib"
python3 "$here/fixver.py" "$lib"
patchelf --add-needed libcimgui_glibc.so "$lib"
patchelf --set-rpath '$ORIGIN' "$lib"
