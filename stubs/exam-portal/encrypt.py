#!/usr/bin/env python3
"""STAND-IN for the exam portal that issues encrypted exam files.

Encrypts a plain exam text the way VB6Cipher.DecryptFile reads it back: a header line
"code,title,username,password" and then every line of the exam, each encrypted on its own
with the key DecryptFile builds from the password. The file is named <code>-Part1.txt.

usage: encrypt.py CODE TITLE USERNAME PASSWORD PLAIN.txt [OUT_DIR]"""
import os
import sys

M = 0xFFFF


class Cipher:
    """The inverse of VB6Cipher.Decrypt: the same key stream, fed with the plain bytes."""

    def __init__(self, key):
        self.si = self.x1a2 = self.i = self.inter = 0
        self.key = [ord(c) for c in key[:16]] + [0] * (16 - len(key[:16]))
        self.x1a0 = [0] * 8

    def code(self):
        a, b = (self.x1a2 + self.i) & M, self.x1a0[self.i]
        high_word, multiplier = 346, 20021
        b, self.si = self.si, b
        b, a = a, b
        if b:
            b = (b * multiplier) & M
        b, high_word = high_word, b
        if b:
            b = (b * self.si) & M
            high_word = (b + high_word) & M
        b, self.si = self.si, b
        b = (b * multiplier) & M
        a = (high_word + a) & M
        b = (b + 1) & M
        self.x1a2, self.x1a0[self.i] = a, b
        self.inter ^= b ^ a
        self.i = (self.i + 1) & M

    def assemble(self):
        self.inter = 0
        self.x1a0[0] = (self.key[0] * 256 + self.key[1]) & M
        self.code()
        for k in range(1, 8):
            self.x1a0[k] = (self.x1a0[k - 1] ^ (self.key[2 * k] * 256 + self.key[2 * k + 1])) & M
            self.code()
        self.i = 0

    def encrypt(self, text):
        out = []
        for plain in text.encode('utf-8'):
            self.assemble()
            out.append(plain ^ ((self.inter >> 8) ^ (self.inter & 0xFF)))
            self.key = [c ^ plain for c in self.key]
        return ''.join(chr(97 + (b >> 4)) + chr(97 + (b & 15)) for b in out)


def encrypt_line(line, password):
    return Cipher((password + 'Gy0zs5DjzfHvyPAH')[:16]).encrypt(line)


def main(code, title, username, password, plain_path, out_dir='.'):
    with open(plain_path, encoding='utf-8') as f:
        lines = [line.rstrip('\r\n') for line in f if line.strip()]
    out_path = os.path.join(out_dir, f'{code}-Part1.txt')
    with open(out_path, 'w', newline='\r\n') as f:
        for line in [f'{code},{title},{username},{password}'] + lines:
            f.write(encrypt_line(line, password) + '\n')
    print(out_path)


if __name__ == '__main__':
    if len(sys.argv) not in (6, 7):
        sys.exit(__doc__)
    main(*sys.argv[1:])
