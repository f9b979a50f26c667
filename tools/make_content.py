#!/usr/bin/env python3
"""Writes the game's placeholder content into src/Content: blank art (plain white or light-grey
shapes on transparent ground, at the sizes the code relies on), silent sound effects and songs,
the all-zero logo byte array, the three fonts' descriptions (DejaVu Sans), the placeholder
effects and Content.mgcb, which the build hands to MonoGame's content builder.

The effects are placeholders because no effect compiler for MonoGame's OpenGL profile runs on
Linux: each is an MGFX effect (as MonoGame 3.8.6's Effect class reads it) with the techniques and
parameters the code selects and no shaders of its own, so SpriteBatch's shaders draw unchanged.
They are written here straight as .xnb files, which Content.mgcb copies to the output.

Run it from anywhere: python3 tools/make_content.py
"""
import os, struct, zlib

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Content')
WHITE, GREY, CLEAR = (255, 255, 255, 255), (211, 211, 211, 255), (0, 0, 0, 0)


def write(name, data):
    path = os.path.join(ROOT, name)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


def png(name, width, height, pixel):
    """pixel(x, y) gives an RGBA tuple."""
    rows = b''.join(b'\0' + b''.join(bytes(pixel(x, y)) for x in range(width)) for y in range(height))
    chunk = lambda kind, data: struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    write(name, b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', width, height, 8, 6, 0, 0, 0))
          + chunk(b'IDAT', zlib.compress(rows, 9)) + chunk(b'IEND', b''))


def fill(colour):
    return lambda x, y: colour


def box(x0, y0, w, h, colour=WHITE, edge=None):
    """A rectangle on transparent ground, optionally with a one-pixel light-grey edge."""
    def pixel(x, y):
        if not (x0 <= x < x0 + w and y0 <= y < y0 + h):
            return CLEAR
        if edge and (x in (x0, x0 + w - 1) or y in (y0, y0 + h - 1)):
            return edge
        return colour
    return pixel


def disc(cx, cy, r, colour=WHITE):
    return lambda x, y: colour if (x + 0.5 - cx) ** 2 + (y + 0.5 - cy) ** 2 <= r * r else CLEAR


def blocks(x, y):
    # Bordered block cell, bordered ball cell, a row of twelve 64x64 blocks, fourteen 32x32 ones.
    if x < 128:
        return box(32, 32, 64, 64, WHITE, GREY)(x, y)
    if x < 256:
        return disc(192, 64, 32)(x, y)
    if y < 64:
        return box(256 + (x - 256) // 64 * 64, 0, 64, 64, WHITE, GREY)(x, y)
    if 96 <= y < 128 and x < 704:
        return box(256 + (x - 256) // 32 * 32, 96, 32, 32, WHITE, GREY)(x, y)
    return CLEAR


def wav(name, seconds, rate=44100, channels=2):
    data = b'\0' * (int(seconds * rate) * channels * 2)
    fmt = struct.pack('<HHIIHH', 1, channels, rate, rate * channels * 2, channels * 2, 16)
    write(name, b'RIFF' + struct.pack('<I', 36 + len(data)) + b'WAVEfmt ' + struct.pack('<I', 16) + fmt
          + b'data' + struct.pack('<I', len(data)) + data)


def string(s):
    data = s.encode()
    return bytes([len(data)]) + data


def effect(name, key, parameters, techniques):
    """parameters: (name, kind) with kind 'float', 'vector4' or 'texture'; techniques: names."""
    mgfx = b'MGFX' + bytes([11, 0]) + struct.pack('<iii', key, 0, 0) + struct.pack('<i', len(parameters))
    for pname, kind in parameters:
        cls, typ, rows, cols = {'float': (0, 3, 1, 1), 'vector4': (1, 3, 1, 4), 'texture': (3, 7, 0, 0)}[kind]
        mgfx += bytes([cls, typ]) + string(pname) + string('') + struct.pack('<i', 0) + bytes([rows, cols])
        mgfx += struct.pack('<ii', 0, 0) + b''.join(struct.pack('<f', 0) for _ in range(rows * cols))
    mgfx += struct.pack('<i', len(techniques))
    for tname in techniques:
        mgfx += string(tname) + struct.pack('<ii', 0, 1) + string('P0') + struct.pack('<iii', 0, -1, -1) + b'\0\0\0'
    mgfx += b'MGFX'
    reader = string('Microsoft.Xna.Framework.Content.EffectReader')
    body = bytes([1]) + reader + struct.pack('<i', 0) + bytes([0, 1]) + struct.pack('<i', len(mgfx)) + mgfx
    write(name, b'XNBd' + bytes([5, 0]) + struct.pack('<i', 10 + len(body)) + body)


FONT = '''<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>DejaVu Sans</FontName>
    <Size>{}</Size>
    <Spacing>0</Spacing>
    <UseKerning>true</UseKerning>
    <Style>Regular</Style>
    <DefaultCharacter>?</DefaultCharacter>
    <CharacterRegions>
      <CharacterRegion>
        <Start>&#32;</Start>
        <End>&#126;</End>
      </CharacterRegion>
    </CharacterRegions>
  </Asset>
</XnaContent>
'''


def main():
    textures = {
        'images/fixed/whitescreen': (1280, 720, fill(WHITE)),
        'images/fixed/loadprogressbar': (640, 25, fill(GREY)),
        'images/fixed/loadprogressborder': (640, 25, box(0, 0, 640, 25, CLEAR, WHITE)),
        'images/fixed/disk': (64, 64, disc(32, 32, 28)),
        'images/fixed/silhouette': (64, 64, disc(32, 32, 30, GREY)),
        'images/fixed/guide': (400, 80, lambda x, y: disc(x // 80 * 80 + 40, 40, 36)(x, y)),
        'images/fixed/messagebox': (40, 380, fill(GREY)),
        'images/fixed/ticker': (64, 64, disc(32, 32, 30)),
        'images/splitscreens': (80, 300, lambda x, y: box(0, y // 50 * 50, 80, 50, GREY, WHITE)(x, y)),
        'images/blocks': (1024, 128, blocks),
        'images/tickbox': (32, 32, box(0, 0, 32, 32, CLEAR, WHITE)),
        'images/tick': (32, 32, box(8, 8, 16, 16)),
        'images/cross': (32, 32, box(8, 8, 16, 16, GREY)),
        'images/fastforward': (72, 48, box(0, 0, 72, 48)),
        'images/fail': (48, 48, disc(24, 24, 22)),
    }
    for button in ['start', 'back', 'A', 'B', 'X', 'Y', 'leftstick', 'rightstick', 'lefttrigger', 'righttrigger',
                   'leftshoulder', 'rightshoulder', 'dpad']:
        textures['images/fixed/' + button] = (80, 80, disc(40, 40, 36, GREY))
    for i in range(8):
        textures['images/fixed/smallticker%d' % i] = (64, 64, disc(32, 32, 8 + 3 * i))
    for i in range(10):
        textures['images/backgrounds/background%d' % i] = (1920, 1080, fill(GREY))
    for letter, width in {0: 165, 1: 36, 2: 100, 4: 100, 5: 100, 7: 100, 10: 95, 12: 115, 13: 100, 14: 100}.items():
        textures['images/logo/%d' % letter] = (width, 140, box(0, 0, width, 140))
    for name, (w, h, pixel) in textures.items():
        png(name + '.png', w, h, pixel)

    effects_list = ['menuselect', 'menumove', 'fixed/showmessagebox', 'fixed/selectmessageoption', 'bounce', 'collect',
                    'generate', 'push', 'pass', 'fail']
    songs = ['title', 'game', 'section', 'end']
    for name in effects_list:
        wav('audio/%s.wav' % name, 0.25)
    for name in songs:
        wav('audio/%s.wav' % name, 1)

    for name, size in (('small', 15), ('medium', 26), ('large', 44)):
        write('fonts/%s.spritefont' % name, FONT.format(size).encode())

    write('logo.xml', ('<?xml version="1.0" encoding="utf-8"?>\n<XnaContent>\n  <Asset Type="byte[]">'
                       + ' '.join(['0'] * (60 * 193 * 3)) + '</Asset>\n</XnaContent>\n').encode())

    effect('effects/fixed/spritebatch.xnb', 1, [('particleImage', 'texture'), ('particleShaderFrame', 'float'),
           ('imageSection', 'vector4'), ('nonParticleShaderValue', 'float')],
           ['Normal', 'Glow', 'Dissolve', 'Particle2048', 'Particle1024'])
    effect('effects/fixed/screeneffect.xnb', 2, [('amount', 'float')],
           ['Normal', 'Blur', 'BlackHole', 'SmallSquares', 'Pixelate'])
    effect('effects/background.xnb', 3, [('colourOffset', 'float')], ['Normal'])

    mgcb = ['#----------------------------- Global Properties ----------------------------#', '',
            '/outputDir:bin/$(Platform)', '/intermediateDir:obj/$(Platform)', '/platform:DesktopGL',
            '/config:', '/profile:Reach', '/compress:False', '', '#-------------------------------- Content --------------------------------#', '']
    for name in sorted(textures):
        mgcb += ['#begin %s.png' % name, '/importer:TextureImporter', '/processor:TextureProcessor',
                 '/processorParam:ColorKeyEnabled=False', '/processorParam:PremultiplyAlpha=True', '/build:%s.png' % name, '']
    for name in effects_list:
        mgcb += ['#begin audio/%s.wav' % name, '/importer:WavImporter', '/processor:SoundEffectProcessor',
                 '/processorParam:Quality=Best', '/build:audio/%s.wav' % name, '']
    for name in songs:
        mgcb += ['#begin audio/%s.wav' % name, '/importer:WavImporter', '/processor:SongProcessor',
                 '/processorParam:Quality=Best', '/build:audio/%s.wav' % name, '']
    for name in ('small', 'medium', 'large'):
        mgcb += ['#begin fonts/%s.spritefont' % name, '/importer:FontDescriptionImporter',
                 '/processor:FontDescriptionProcessor', '/processorParam:PremultiplyAlpha=True',
                 '/processorParam:TextureFormat=Compressed', '/build:fonts/%s.spritefont' % name, '']
    mgcb += ['#begin logo.xml', '/importer:XmlImporter', '/processor:PassThroughProcessor', '/build:logo.xml', '']
    for name in ('effects/fixed/spritebatch', 'effects/fixed/screeneffect', 'effects/background'):
        mgcb += ['#begin %s.xnb' % name, '/copy:%s.xnb' % name, '']
    write('Content.mgcb', '\n'.join(mgcb).encode())


main()
