#!/usr/bin/env python3
# Stand-in for a search site, for NetSearch's sample site definition (src/source/sample.ini):
# a small http server on 127.0.0.1 that searches the pages in stubs/searchsite/ for the words of
# the query, pages the results and serves each page.
#   python3 stubs/searchsite.py [port]        (port 8765 when not given)
# /search?ie=CHARSET&q=WORDS&sort=rel|title&title=0|1&num=N&page=P
#   ie: charset of the query and of the answer (UTF-8, Shift_JIS, ...); q: words separated by
#   spaces, a page must hold all of them (title=1: in its title); sort: rel = most hits first,
#   title = by title; num: results a page (3); page: page number (1).
# /page/NAME?ie=CHARSET   the page NAME, sent in CHARSET.
import html
import os
import re
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PAGES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "searchsite")


def load(name):
    with open(os.path.join(PAGES, name), encoding="utf-8") as f:
        page = f.read()
    title = re.search(r"<title>(.*?)</title>", page, re.S).group(1)
    body = re.search(r"<body>(.*)</body>", page, re.S).group(1)
    text = " ".join(re.sub(r"<[^>]+>", " ", body).split())
    return page, title, text


def search(words, title_only, sort):
    hits = []
    for name in sorted(os.listdir(PAGES)):
        page, title, text = load(name)
        where = (title if title_only else title + " " + text).casefold()
        counts = [where.count(w.casefold()) for w in words]
        if words and all(counts):
            hits.append((sum(counts), title, text, name))
    if sort == "title":
        hits.sort(key=lambda h: h[1])
    else:
        hits.sort(key=lambda h: -h[0])
    return hits


def snippet(text, word):
    i = max(text.casefold().find(word.casefold()), 0)
    start = max(i - 20, 0)
    return ("…" if start else "") + text[start:i + 40] + ("…" if i + 40 < len(text) else "")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path, _, query = self.path.partition("?")
        ie = urllib.parse.parse_qs(query, encoding="latin-1").get("ie", ["UTF-8"])[0]
        try:
            "".encode(ie)
        except LookupError:
            ie = "UTF-8"
        args = {k: v[0] for k, v in urllib.parse.parse_qs(query, encoding=ie, errors="replace").items()}
        if path == "/search":
            self.answer(self.results(args, ie), ie)
        elif path.startswith("/page/") and os.path.basename(path) in os.listdir(PAGES):
            page = load(os.path.basename(path))[0]
            self.answer(page.replace('charset="UTF-8"', 'charset="%s"' % ie), ie)
        else:
            self.send_error(404)

    def results(self, args, ie):
        q = args.get("q", "")
        words = q.split()
        num = int(args.get("num", "3") or 3)
        page = max(int(args.get("page", "1") or 1), 1)
        hits = search(words, args.get("title") == "1", args.get("sort", "rel"))
        shown = hits[(page - 1) * num:page * num]
        site = "http://" + self.headers.get("Host", "127.0.0.1:%d" % self.server.server_port)
        e = html.escape
        out = ['<!DOCTYPE html>\n<html><head><meta charset="%s"><title>検索: %s</title></head>\n<body>\n' % (ie, e(q)),
               "<h1>「%s」の検索結果 %d件中 %d-%d件目</h1>\n" % (e(q), len(hits), (page - 1) * num + min(len(shown), 1), (page - 1) * num + len(shown)),
               '<table class="results">\n']
        for score, title, text, name in shown:
            out.append('<tr><th><a href="%s/page/%s?ie=%s">%s</a></th><td>%s</td></tr>\n'
                       % (site, name, ie, e(title), e(snippet(text, words[0]))))
        out.append('</table>\n<div class="pager">')
        for label, to in (("前へ", page - 1), ("次へ", page + 1)):
            if to >= 1 and (to - 1) * num < len(hits) and to != page:
                link = dict(args, ie=ie, page=str(to))
                out.append(' <a href="%s/search?%s">%s</a>' % (site, e(urllib.parse.urlencode(link, encoding=ie)), label))
        out.append("</div>\n</body></html>\n")
        return "".join(out)

    def answer(self, text, ie):
        data = text.encode(ie, errors="xmlcharrefreplace")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=" + ie)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("search site on http://127.0.0.1:%d/search" % port, flush=True)
    server.serve_forever()
