#!/usr/bin/env python3
# Makes the blank placeholder content under Game/Content from the game file Game/weltadex.xml:
# one plain-coloured DXT1 texture XNB per <assetid> (frames a step of ten apart share a shade) and for the
# 512x80 logo; the XACT settings file Audio/weltadex.xgs (categories Music and Default); for every
# <soundid> S and for logo a wave bank S.xwb holding one short silent PCM wave and a sound bank
# S.xsb holding one cue named S (bank logo: cue biline, 1 s); the <track> Song XNB and its silent
# Ogg file (made by sox). Run from the project root: python3 stubs/make_content.py
import os
import struct
import subprocess
import xml.etree.ElementTree as ET

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "Game")
CONTENT = os.path.join(ROOT, "Content")
AUDIO = os.path.join(CONTENT, "Audio")
RATE = 8000
PALETTE = [(200, 60, 60), (60, 160, 60), (60, 90, 200), (200, 170, 40), (150, 70, 190),
           (40, 170, 170), (210, 110, 40), (120, 120, 120), (230, 230, 230)]


def xnb_string(s):
    data = s.encode("utf-8")
    n, out = len(data), b""
    while n >= 0x80:
        out += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return out + bytes([n]) + data


def write_xnb(name, readers, body):
    payload = bytes([len(readers)])
    for reader in readers:
        payload += xnb_string("Microsoft.Xna.Framework.Content." + reader) + struct.pack("<i", 0)
    payload += bytes([0, 1]) + body
    with open(os.path.join(CONTENT, name + ".xnb"), "wb") as f:
        f.write(b"XNBd" + bytes([5, 0]) + struct.pack("<I", len(payload) + 10) + payload)


def write_texture(name, nFrameWidth, nFrameHeight, nFramesWide, nFramesHigh, colour):
    width, height = nFrameWidth * nFramesWide, nFrameHeight * nFramesHigh
    blocks = bytearray()
    for by in range(0, height, 4):
        for bx in range(0, width, 4):
            nFrame = (by // nFrameHeight) * nFramesWide + bx // nFrameWidth
            shade = [min(255, c + (nFrame % 10) * 8) for c in colour]
            c565 = ((shade[0] >> 3) << 11) | ((shade[1] >> 2) << 5) | (shade[2] >> 3)
            blocks += struct.pack("<HHI", c565, c565, 0)
    body = struct.pack("<iIIII", 4, width, height, 1, len(blocks)) + blocks   # 4 = SurfaceFormat.Dxt1
    write_xnb(name, ["Texture2DReader"], body)


def write_xgs():
    names = b"Default\0Music\0"
    cats = b""
    for _ in range(2):   # no instance limit, no fades, 0 dB, public
        cats += struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, 0xB4, 0x02)
    header_size = 77
    cats_offset = header_size
    names_offset = cats_offset + len(cats)
    end = names_offset + len(names)
    header = b"XGSF" + struct.pack("<HHHIIB", 46, 42, 0, 0, 0, 3)
    header += struct.pack("<HHHHHHH", 2, 0, 0, 0, 0, 0, 0)
    header += struct.pack("<11I", cats_offset, end, 0, 0, 0, 0, names_offset, end, end, end, end)
    with open(os.path.join(AUDIO, "weltadex.xgs"), "wb") as f:
        f.write(header + cats + names)


def write_xwb(sBank, fSeconds):
    wave = bytes(int(RATE * fSeconds) * 2)   # 16-bit mono silence
    fmt = (1 << 31) | (2 << 23) | (RATE << 5) | (1 << 2)   # 16-bit, align 2, rate, mono, PCM
    bankdata = struct.pack("<ii", 0, 1) + sBank.encode().ljust(64, b"\0") + struct.pack("<iii", 24, 64, 4)
    entry = struct.pack("<iIiiii", 0, fmt, 0, len(wave), 0, 0)
    data_offset = 52
    entry_offset = data_offset + len(bankdata)
    wave_offset = entry_offset + len(entry)
    header = b"WBND" + struct.pack("<ii", 46, 44)
    header += struct.pack("<10i", data_offset, len(bankdata), entry_offset, len(entry), 0, 0, 0, 0,
                          wave_offset, len(wave))
    with open(os.path.join(AUDIO, sBank + ".xwb"), "wb") as f:
        f.write(header + bankdata + entry + wave)


def write_xsb(sBank, sCue):
    cue_names = sCue.encode() + b"\0"
    bank_names_offset = 74
    cue_names_offset = bank_names_offset + 64
    cues_offset = cue_names_offset + len(cue_names)
    sound_offset = cues_offset + 5
    header = b"SDBK" + struct.pack("<HHHIIB", 46, 43, 0, 0, 0, 1)
    header += struct.pack("<HHHHBHHH", 1, 0, 0, 1, 1, 1, len(cue_names), 0)
    header += struct.pack("<10I", cues_offset, 0, cue_names_offset, 0, 0, 0, bank_names_offset, 0, 0,
                          sound_offset)
    cue = struct.pack("<BI", 0, sound_offset)
    sound = struct.pack("<BHBhBHHB", 0, 0, 0xB4, 0, 0, 0, 0, 0)   # category Default, track 0, bank 0
    with open(os.path.join(AUDIO, sBank + ".xsb"), "wb") as f:
        f.write(header + sBank.encode().ljust(64, b"\0") + cue_names + cue + sound)


def main():
    game = ET.parse(os.path.join(ROOT, "weltadex.xml")).getroot()
    os.makedirs(AUDIO, exist_ok=True)
    write_texture("logo", 512, 80, 1, 1, (230, 230, 230))
    for nIndex, sprite in enumerate(game.iter("sprite")):
        write_texture(sprite.findtext("asset/assetid").lower(),
                      int(sprite.findtext("framewidth")), int(sprite.findtext("frameheight")),
                      int(sprite.findtext("frameswide")), int(sprite.findtext("frameshigh")),
                      PALETTE[nIndex % len(PALETTE)])
    write_xgs()
    write_xwb("logo", 1.0)
    write_xsb("logo", "biline")
    for sID in sorted({s.text.lower() for s in game.iter("soundid")}):
        write_xwb(sID, 0.1)
        write_xsb(sID, sID)
    for track in game.iter("track"):
        sTrack = track.text.lower()
        subprocess.run(["sox", "-n", "-r", "22050", "-c", "1", os.path.join(CONTENT, sTrack + ".ogg"),
                        "trim", "0", "2"], check=True)
        write_xnb(sTrack, ["SongReader", "Int32Reader"],
                  xnb_string(sTrack + ".ogg") + bytes([2]) + struct.pack("<i", 2000))


main()
