#!/usr/bin/env python3
"""Stand-in for the vendor's package builder and update server: writes a .upd package of a
folder (in the format that FormUnpack and FilePacker read) and, with --server,
publishes it in a folder served by `python3 -m http.server --bind 127.0.0.1 PORT --directory FOLDER`.

usage: pack.py SRC_DIR FROM_VERSION TO_VERSION NOTES_RTF OUT_UPD [--server FOLDER [--1c]]
"""
import argparse
import datetime
import os
import shutil
import struct
import xml.etree.ElementTree as ET
import zipfile
import zlib

ENC = 'cp1251'


def block(data):
    """Int32 little-endian length, then the bytes."""
    return struct.pack('<i', len(data)) + data


def packed(data):
    """Packed buffer: Int32 unpacked length, 0x08 0x00, raw deflate (Zip16Alg.PackBuffer)."""
    c = zlib.compressobj(9, zlib.DEFLATED, -15)
    return struct.pack('<i', len(data)) + b'\x08\x00' + c.compress(data) + c.flush()


def build(src_dir, src_ver, dst_ver, notes):
    out = [b'PATCH', block(b'PATCHHEAD')]
    out += [block(b'SRCVERSION'), block(src_ver.encode(ENC)), b'\x00']
    out += [block(b'DSTVERSION'), block(dst_ver.encode(ENC)), b'\x00']
    today = datetime.date.today().strftime('%d.%m.%Y')
    out += [block(b'CRTDATE'), block(packed(today.encode(ENC))), b'\x00']
    out += [block(b'COMMENT'), block(packed(notes)), b'\x00']
    out += [block(b'FORMATTYPE'), struct.pack('<ii', 1, 1)]
    out.append(block(b'PATCHBODY'))
    for top, dirs, files in os.walk(src_dir):
        dirs.sort()
        for name in sorted(files):
            path = os.path.join(top, name)
            rel = os.path.relpath(path, src_dir).replace(os.sep, '\\')
            with open(path, 'rb') as f:
                out += [block(rel.encode(ENC)), block(packed(f.read()))]
    return b''.join(out)


def version_key(text):
    return tuple(int(p) for p in text.split('.'))


def publish(server, upd, src_ver, dst_ver, notes, is1c):
    os.makedirs(server, exist_ok=True)
    name = os.path.basename(upd)
    if os.path.abspath(os.path.join(server, name)) != os.path.abspath(upd):
        shutil.copyfile(upd, os.path.join(server, name))
    txt = os.path.splitext(name)[0] + '.zip'
    with zipfile.ZipFile(os.path.join(server, txt), 'w', zipfile.ZIP_DEFLATED) as z:
        z.writestr('COMMENT.RTF', notes)
    check = os.path.join(server, 'check.txt')
    if not os.path.exists(check):
        with open(check, 'w') as f:
            f.write('OK\n')

    list_path = os.path.join(server, 'list1c.xml' if is1c else 'list.xml')
    root = ET.parse(list_path).getroot() if os.path.exists(list_path) else ET.Element('list')
    releases = [r for r in root.findall('release') if r.get('VERNAME') != dst_ver]
    releases.append(ET.Element('release', {
        'VERNAME': dst_ver, 'FROMVERNAME': src_ver,
        'DATE': datetime.date.today().strftime('%d.%m.%Y'),
        'UPDSIZE': str(os.path.getsize(upd)), 'FILENAME': name, 'UPD': name, 'TXT': txt}))
    root = ET.Element('list')
    root.extend(sorted(releases, key=lambda r: version_key(r.get('VERNAME'))))
    ET.indent(root)
    ET.ElementTree(root).write(list_path, encoding='utf-8', xml_declaration=True)


def main():
    ap = argparse.ArgumentParser(description='Write a .upd package and publish it.')
    ap.add_argument('src_dir')
    ap.add_argument('from_version')
    ap.add_argument('to_version')
    ap.add_argument('notes_rtf')
    ap.add_argument('out_upd')
    ap.add_argument('--server', metavar='FOLDER')
    ap.add_argument('--1c', dest='is1c', action='store_true', help='publish in list1c.xml')
    a = ap.parse_args()
    if a.is1c and not a.server:
        ap.error('--1c needs --server')
    with open(a.notes_rtf, 'rb') as f:
        notes = f.read()
    with open(a.out_upd, 'wb') as f:
        f.write(build(a.src_dir, a.from_version, a.to_version, notes))
    if a.server:
        publish(a.server, a.out_upd, a.from_version, a.to_version, notes, a.is1c)
    print(a.out_upd)


if __name__ == '__main__':
    main()
