// The C23 sscanf entry that ImGui.NET's cimgui calls, for a glibc older than 2.38 (see patch.sh).
#include <stdarg.h>
#include <stdio.h>
int __isoc23_sscanf(const char *s, const char *format, ...) { va_list ap; va_start(ap, format); int r = vsscanf(s, format, ap); va_end(ap); return r; }
