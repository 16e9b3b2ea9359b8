#!/usr/bin/env python3
"""STAND-IN for the licence server that ActivationForm posts to.

Takes the activation post (user, pass, email, order_id, machine_id) on this machine and
refuses every one: it never answers AUTH_SUCCESS, so no licence is ever written.

usage: server.py [PORT]   (default 8765; listens on 127.0.0.1 only)"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('utf-8'))
        machine = form.get('machine_id', ['?'])[0]
        body = f'ACTIVATION_REFUSED: this is a stand-in licence server; it activates no machine ({machine}).'
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.end_headers()
        self.wfile.write(body.encode('utf-8'))


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    print(f'licence-server stand-in on http://127.0.0.1:{port}/activate_quiz.php (refuses every activation)')
    HTTPServer(('127.0.0.1', port), Handler).serve_forever()
