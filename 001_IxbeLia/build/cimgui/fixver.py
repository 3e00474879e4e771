# Rewrites the GLIBC_2.38 version needs of an ELF64 library as GLIBC_2.2.5 (same library).
import struct, sys
p = sys.argv[1]
b = bytearray(open(p, 'rb').read())
shoff, = struct.unpack_from('<Q', b, 0x28)
shentsize, shnum, shstrndx = struct.unpack_from('<HHH', b, 0x3A)
secs = [struct.unpack_from('<IIQQQQIIQQ', b, shoff + i * shentsize) for i in range(shnum)]
vr = next(s for s in secs if s[1] == 0x6ffffffe)  # SHT_GNU_verneed
strtab = secs[vr[6]]
def name(off):
    o = strtab[4] + off
    return bytes(b[o:b.index(0, o)]).decode()
off = vr[4]
while True:
    vn_version, vn_cnt, vn_file, vn_aux, vn_next = struct.unpack_from('<HHIII', b, off)
    aux = off + vn_aux
    entries = []
    for _ in range(vn_cnt):
        h, fl, other, nm, nxt = struct.unpack_from('<IHHII', b, aux)
        entries.append((aux, h, nm, name(nm)))
        aux += nxt
    base = next((e for e in entries if e[3] == 'GLIBC_2.2.5'), None)
    for a, h, nm, n in entries:
        if n == 'GLIBC_2.38' and base:
            struct.pack_into('<I', b, a, base[1])
            struct.pack_into('<I', b, a + 8, base[2])
            print('patched', name(vn_file))
    if not vn_next: break
    off += vn_next
open(p, 'wb').write(b)
