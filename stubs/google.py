#!/usr/bin/env python3
# Stand-in for Google's result pages and the download site; not a search engine.
# python3 stubs/google.py [PORT] listens on 127.0.0.1 (PORT 0: a free port) and prints its URL.
# /www.google.com/search?q=... and /www.google.co.jp/search?q=...: the pages of pages.tsv
# that hold every word of q, in the layout that AngleParse reads; an empty q gives a page with no #search.
# Any other path: the file under stubs/, or 404.
import html
import os
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(HERE, 'pages.tsv'), encoding='utf-8') as f:
    PAGES = [line.rstrip('\n').split('\t') for line in f if line.strip()]


def result_page(q):
    start = time.perf_counter()
    words = q.split()
    if not words:
        return '<html><body><form action="/search"><input name="q"></form></body></html>'
    found = [p for p in PAGES if all(w.lower() in ' '.join(p).lower() for w in words)]
    related = []
    for url, title, snippet in found:
        for w in title.split():
            if w not in words and q + ' ' + w not in related:
                related.append(q + ' ' + w)
    e = html.escape
    rc = ''.join('<div class="rc"><a href="%s"><h3>%s</h3></a><span class="st">%s</span></div>'
                 % (e(u), e(t), e(s)) for u, t, s in found[:10])
    brs = ''.join('<p>%s</p>' % e(k) for k in related[:8])
    return ('<html><body><div id="result-stats">約 %s 件 （%.2f 秒）</div><div id="search">%s</div>'
            '<div id="brs">%s</div></body></html>'
            % (format(len(found), ','), time.perf_counter() - start, rc, brs))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        file = os.path.join(HERE, url.path.lstrip('/'))
        if url.path in ('/www.google.com/search', '/www.google.co.jp/search'):
            q = parse_qs(url.query).get('q', [''])[0]
            self.answer(200, 'text/html', result_page(q).encode())
        elif os.path.isfile(file):
            with open(file, 'rb') as f:
                self.answer(200, 'text/plain', f.read())
        else:
            self.answer(404, 'text/plain', b'not found')

    def answer(self, status, kind, body):
        self.send_response(status)
        self.send_header('Content-Type', kind + '; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8000), Handler)
print('http://127.0.0.1:%d/' % server.server_port, flush=True)
server.serve_forever()
