#!/usr/bin/env python3
"""Writes the blank placeholder art and audio as the .xnb files MonoGame loads.

Reads tools/placeholders.txt, one asset a line ('#' starts a comment):
  texture <name> <width>x<height> <RRGGBB or RRGGBBAA> [ground=<row>]
  sound <name> <seconds>
A texture is one plain colour; with ground=<row> it is clear above that row and the colour
from there down (terrain: opaque where there is ground). A sound is silence.
Each asset goes to 002_Fly/Content/<name>.xnb. Not part of the build.
"""
import os, struct, sys

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..")
OUT = os.path.join(ROOT, "002_Fly", "Content")

def varint(n):
    out = b""
    while True:
        b = n & 0x7F
        n >>= 7
        if n:
            out += bytes([b | 0x80])
        else:
            return out + bytes([b])

def lz4_block(data):
    """A greedy LZ4 block: plain colours shrink to almost nothing."""
    out = bytearray()
    table = {}
    i = anchor = 0
    end = len(data) - 12
    while i < end:
        key = data[i:i + 4]
        cand = table.get(key)
        table[key] = i
        if cand is None or i - cand > 0xFFFF:
            i += 1
            continue
        length = 4
        while i + length < len(data) - 5 and data[cand + length] == data[i + length]:
            length += 1
        lit = i - anchor
        ml = length - 4
        out.append((min(lit, 15) << 4) | min(ml, 15))
        if lit >= 15:
            n = lit - 15
            while n >= 255:
                out.append(255)
                n -= 255
            out.append(n)
        out += data[anchor:i]
        out += struct.pack("<H", i - cand)
        if ml >= 15:
            n = ml - 15
            while n >= 255:
                out.append(255)
                n -= 255
            out.append(n)
        i += length
        anchor = i
    lit = len(data) - anchor
    out.append(min(lit, 15) << 4)
    if lit >= 15:
        n = lit - 15
        while n >= 255:
            out.append(255)
            n -= 255
        out.append(n)
    out += data[anchor:]
    return bytes(out)

def xnb(reader, body):
    name = reader.encode()
    content = varint(1) + varint(len(name)) + name + struct.pack("<i", 0) + varint(0) + varint(1) + body
    packed = struct.pack("<I", len(content)) + lz4_block(content)
    # Flag 0x40: the content is one LZ4 block, after its unpacked size.
    return b"XNBd" + bytes([5, 0x40]) + struct.pack("<I", 10 + len(packed)) + packed

def texture(w, h, rgba, ground):
    clear = bytes(4)
    rows = [clear * w if ground is not None and y < ground else rgba * w for y in range(h)]
    data = b"".join(rows)
    body = struct.pack("<iIIII", 0, w, h, 1, len(data)) + data
    return xnb("Microsoft.Xna.Framework.Content.Texture2DReader", body)

def sound(seconds):
    rate = 22050
    fmt = struct.pack("<HHIIHHH", 1, 1, rate, rate * 2, 2, 16, 0)
    data = bytes(max(2, int(rate * seconds) * 2))
    body = (struct.pack("<I", len(fmt)) + fmt + struct.pack("<I", len(data)) + data
            + struct.pack("<iii", 0, len(data) // 2, int(seconds * 1000)))
    return xnb("Microsoft.Xna.Framework.Content.SoundEffectReader", body)

def main():
    count = 0
    for line in open(os.path.join(ROOT, "tools", "placeholders.txt")):
        line = line.split("#")[0].strip()
        if not line:
            continue
        parts = line.split()
        if parts[0] == "texture":
            w, h = (int(v) for v in parts[2].split("x"))
            c = parts[3]
            rgba = bytes.fromhex(c if len(c) == 8 else c + "ff")
            # Premultiplied alpha, as the content pipeline stores it.
            a = rgba[3]
            rgba = bytes([rgba[0] * a // 255, rgba[1] * a // 255, rgba[2] * a // 255, a])
            opts = dict(p.split("=") for p in parts[4:])
            data = texture(w, h, rgba, int(opts["ground"]) if "ground" in opts else None)
        elif parts[0] == "sound":
            data = sound(float(parts[2]))
        else:
            sys.exit("unknown kind: " + line)
        path = os.path.join(OUT, parts[1] + ".xnb")
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(data)
        count += 1
    print(count, "assets written")

if __name__ == "__main__":
    main()
