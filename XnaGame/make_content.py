#!/usr/bin/env python3
"""Writes the XNA game's placeholder content into OUTDIR/Content (none ships in the repo).

- every Texture2D the game loads by a literal name (scanned from LoadManager.cs and Emoticon.cs),
  as a solid-colour XNB texture;
- the two SpriteFonts credits/credits and credits/big, as XNB fonts of block glyphs;
- silent XACT files (FigmentXact.xgs, Sound Bank.xsb, Wave Bank.xwb) holding every cue name the
  code passes to GetCue, in the folders the code spells ('audio' and 'Audio').
Usage: make_content.py SRC_DIR OUTDIR   (SRC_DIR is 014_Figment1/src)
"""
import hashlib, os, re, struct, sys

SRC, OUT = sys.argv[1], os.path.join(sys.argv[2], 'Content')


def s7(n):
    b = bytearray()
    while n >= 0x80:
        b.append((n & 0x7F) | 0x80)
        n >>= 7
    b.append(n)
    return bytes(b)


def xstr(s):
    e = s.encode('utf-8')
    return s7(len(e)) + e


def xnb(readers, body):
    head = s7(len(readers)) + b''.join(xstr(r) + struct.pack('<i', 0) for r in readers) + s7(0)
    data = head + s7(1) + body
    return b'XNB' + b'd' + bytes([5, 0]) + struct.pack('<I', 10 + len(data)) + data


def tex_body(w, h, pixels):
    return struct.pack('<iIII', 0, w, h, 1) + struct.pack('<I', len(pixels)) + pixels


def write(rel, data):
    path = os.path.join(OUT, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


def size_of(name):
    if name.startswith('Tiles/'):
        return 64, 48
    if name.startswith('Backgrounds/title/') and name.rsplit('/', 1)[1] in (
            'playstory', 'unplaystory', 'credits', 'uncredits', 'exit', 'unexit', 'buy', 'unbuy'):
        return 256, 48
    if name.startswith(('Backgrounds/Layer', 'Backgrounds/Opening/')):
        return 320, 180
    if name.startswith(('Sprites/Aranha/', 'Sprites/Sandman/')):
        return 192, 192
    return 64, 64


def texture(name):
    w, h = size_of(name)
    r, g, b = hashlib.md5(name.encode()).digest()[:3]
    if name.rsplit('/', 1)[1].startswith('un'):  # unselected menu entries are dimmer
        r, g, b = r // 3, g // 3, b // 3
    px = bytes([r, g, b, 255]) * (w * h)
    write(name + '.xnb', xnb(['Microsoft.Xna.Framework.Content.Texture2DReader'], tex_body(w, h, px)))


def font(name, cw, ch):
    chars = [chr(c) for c in range(32, 127)]
    tw, th = cw * len(chars), ch
    px = bytearray(tw * th * 4)
    for i, c in enumerate(chars):
        if c == ' ':
            continue
        for y in range(2, ch - 2):
            for x in range(i * cw + 1, i * cw + cw - 1):
                px[(y * tw + x) * 4:(y * tw + x) * 4 + 4] = b'\xff\xff\xff\xff'
    xna = ', Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553'
    lr = 'Microsoft.Xna.Framework.Content.ListReader`1[['
    readers = ['Microsoft.Xna.Framework.Content.SpriteFontReader',
               'Microsoft.Xna.Framework.Content.Texture2DReader',
               lr + 'Microsoft.Xna.Framework.Rectangle' + xna + ']]',
               'Microsoft.Xna.Framework.Content.RectangleReader',
               lr + 'System.Char, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]',
               'Microsoft.Xna.Framework.Content.CharReader',
               lr + 'Microsoft.Xna.Framework.Vector3' + xna + ']]',
               'Microsoft.Xna.Framework.Content.Vector3Reader']
    n = len(chars)
    body = s7(2) + tex_body(tw, th, bytes(px))
    body += s7(3) + struct.pack('<i', n) + b''.join(struct.pack('<4i', i * cw, 0, cw, ch) for i in range(n))
    body += s7(3) + struct.pack('<i', n) + b''.join(struct.pack('<4i', 0, 0, cw, ch) for i in range(n))
    body += s7(5) + struct.pack('<i', n) + ''.join(chars).encode('ascii')
    body += struct.pack('<if', ch + 2, 0.0)
    body += s7(7) + struct.pack('<i', n) + b''.join(struct.pack('<3f', 0, cw, 0) for i in range(n))
    body += b'\x01' + b'?'
    write(name + '.xnb', xnb(readers, body))


def xact(cues):
    # Settings: one category 'Default', no variables, no RPC curves, no DSP.
    cat_off, names_off = 77, 77 + 10
    xgs = b'XGSF' + struct.pack('<HHHIIB', 0, 42, 0, 0, 0, 3)
    xgs += struct.pack('<HHHHHHH', 1, 0, 0, 0, 0, 0, 0)
    xgs += struct.pack('<II', cat_off, 0) + struct.pack('<4I', 0, 0, 0, 0)
    xgs += struct.pack('<5I', names_off, 0, 0, 0, 0)
    xgs += struct.pack('<BHHBHBB', 0xFF, 0, 0, 0, 0, 180, 0) + b'Default\0'
    write('audio/FigmentXact.xgs', xgs)

    # Wave bank: track 0 a short silence for effects, track 1 half a minute of silence for music.
    rate, tracks = 8000, [b'\0' * 800, b'\0' * (8000 * 2 * 30)]
    fmt = 0 | (1 << 2) | (rate << 5) | (2 << 23) | (1 << 31)
    seg0, meta = 52, 52 + 96
    play = meta + 24 * len(tracks)
    entries, off = b'', 0
    for t in tracks:
        entries += struct.pack('<iiiiii', 0, fmt - (1 << 32), off, len(t), 0, 0)
        off += len(t)
    xwb = b'WBND' + struct.pack('<ii', 46, 44)
    xwb += struct.pack('<10i', seg0, 96, meta, len(entries), 0, 0, 0, 0, play, off)
    data = struct.pack('<ii', 0, len(tracks)) + b'Wave Bank'.ljust(64, b'\0') + struct.pack('<iii', 24, 0, 4)
    xwb += data.ljust(96, b'\0') + entries + b''.join(tracks)
    write('Audio/Wave Bank.xwb', xwb)

    # Sound bank: one simple cue per name; music cues play track 1, the rest track 0.
    music = {'Title', 'Start', 'Loop', 'RockOpening', 'RockLoop', 'Ending'}
    names = b'\0'.join(c.encode() for c in cues) + b'\0'
    wb_off = 74
    names_off = wb_off + 64
    cues_off = names_off + len(names)
    snd_off = cues_off + 5 * len(cues)
    sounds = struct.pack('<BHBhBHHB', 0, 0, 180, 0, 0, 0, 0, 0) + struct.pack('<BHBhBHHB', 0, 0, 180, 0, 0, 0, 1, 0)
    xsb = b'SDBK' + struct.pack('<HHHIIB', 0, 43, 0, 0, 0, 3)
    xsb += struct.pack('<HHHHBHHH', len(cues), 0, 0, len(cues), 1, 2, len(names), 0)
    xsb += struct.pack('<10I', cues_off, 0, names_off, 0, 0, 0, wb_off, 0, 0, snd_off)
    xsb += b'Wave Bank'.ljust(64, b'\0') + names
    xsb += b''.join(struct.pack('<BI', 0, snd_off + (12 if c in music else 0)) for c in cues)
    xsb += sounds
    write('audio/Sound Bank.xsb', xsb)


def scan(pattern, files):
    found = set()
    for f in files:
        with open(os.path.join(SRC, f), encoding='utf-8-sig') as fh:
            found.update(re.findall(pattern, fh.read()))
    return sorted(found)


def main():
    code = ['LoadManager.cs'] + [os.path.relpath(os.path.join(d, f), SRC)
                                 for d, _, fs in os.walk(os.path.join(SRC, 'Figment1')) for f in fs if f.endswith('.cs')]
    for name in scan(r'Load<Texture2D>\("([^"]+)"\)', ['LoadManager.cs', 'Figment1/Emoticon.cs']):
        texture(name)
    font('credits/credits', 8, 14)
    font('credits/big', 16, 28)
    xact(scan(r'GetCue\("([^"]+)"\)', code))


if __name__ == '__main__':
    main()
