#!/usr/bin/env python3
"""Stand-in for the image feed server www.imagefeed.example, which cannot be reached from here.

A small HTTP server on 127.0.0.1. WallpaperDownloader reaches it through its own proxy setting
(HTTP proxy 127.0.0.1:PORT), so requests come in proxy form with absolute URLs. It serves a
catalogue made from the .jpg files of a folder, each dated by its file's time:
  /sync?p=&t=yyyyMMdd&us=  the entries "url,fileName,title" dated on or after t, ten per page p,
                           then "more" when another page follows; "none" when the page is empty.
                           Thirty days after the server first saw the user serial us, it answers
                           "expired" and "denied" instead (the trial; its days are kept in
                           trial.txt of the data folder).
  /images/<file>           the image
  /ver                     "ver:<version>" and "url:<page>" for the version given here
  /usercheck               always "invalid": accounts are licences, and this stand-in grants none.
"""
import argparse
import datetime
import os
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HOST = "http://www.imagefeed.example"
PAGE_SIZE = 10
TRIAL_DAYS = 30


def catalogue(folder, since):
    """The folder's .jpg files dated on or after since, oldest first, as (day, name)."""
    entries = []
    for name in sorted(os.listdir(folder)):
        if name.lower().endswith(".jpg"):
            day = datetime.date.fromtimestamp(os.path.getmtime(os.path.join(folder, name)))
            if day >= since:
                entries.append((day, name))
    entries.sort()
    return entries


def trial_expired(data_folder, serial):
    """Records the day a serial is first seen; true once that day is TRIAL_DAYS or more ago."""
    path = os.path.join(data_folder, "trial.txt")
    days = {}
    if os.path.exists(path):
        with open(path) as f:
            for line in f:
                parts = line.split()
                if len(parts) == 2:
                    days[parts[0]] = datetime.datetime.strptime(parts[1], "%Y%m%d").date()
    today = datetime.date.today()
    if serial not in days:
        days[serial] = today
        with open(path, "a") as f:
            f.write("%s %s\n" % (serial, today.strftime("%Y%m%d")))
    return (today - days[serial]).days >= TRIAL_DAYS


class FeedHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        arg = lambda key, default="": query.get(key, [default])[0]
        path = url.path
        if path == "/sync":
            if trial_expired(self.server.data_folder, arg("us").replace(" ", "_") or "-"):
                return self.answer("expired\ndenied\n")
            try:
                since = datetime.datetime.strptime(arg("t"), "%Y%m%d").date()
            except ValueError:
                since = datetime.date.min
            entries = catalogue(self.server.image_folder, since)
            page = int(arg("p", "0") or 0)
            chunk = entries[page * PAGE_SIZE:(page + 1) * PAGE_SIZE]
            if not chunk:
                return self.answer("none\n")
            lines = ["%s/images/%s,%s,%s" % (HOST, name, name, os.path.splitext(name)[0].replace("_", " "))
                     for _, name in chunk]
            if len(entries) > (page + 1) * PAGE_SIZE:
                lines.append("more")
            return self.answer("\n".join(lines) + "\n")
        if path.startswith("/images/"):
            name = os.path.basename(urllib.parse.unquote(path[len("/images/"):]))
            full = os.path.join(self.server.image_folder, name)
            if not os.path.isfile(full):
                return self.send_error(404)
            with open(full, "rb") as f:
                return self.answer(f.read(), "image/jpeg")
        if path == "/ver":
            return self.answer("ver:%s\nurl:%s\n" % (self.server.version, self.server.page))
        if path == "/usercheck":
            return self.answer("invalid\n")
        self.send_error(404)

    def answer(self, body, content_type="text/plain"):
        data = body.encode() if isinstance(body, str) else body
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    here = os.path.dirname(os.path.abspath(__file__))
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--images", default=os.path.join(here, "images"), help="folder of .jpg files")
    parser.add_argument("--data", default=os.path.join(here, "data"), help="folder of the trial file")
    parser.add_argument("--version", default="1.0.0.0", help="the newest version of the program")
    parser.add_argument("--page", default=HOST + "/download", help="where that version is found")
    args = parser.parse_args()
    os.makedirs(args.data, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), FeedHandler)
    server.image_folder, server.data_folder = args.images, args.data
    server.version, server.page = args.version, args.page
    print("feed stand-in on 127.0.0.1:%d serving %s" % (args.port, args.images), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
