#!/usr/bin/env python3
"""Stand-in for the SMS gateway that User.SendMobileMSM calls, which cannot be reached from here.

A small HTTP server on 127.0.0.1 that the application reaches as its proxy (the http_proxy variable),
so the gateway's URL in the code stays as it is. It answers in the gateway's codes, worked out from
the request itself: -1 for an unknown Uid, -2 for a wrong Key, -41 for an empty phone, -4 for a phone
that is not a mobile number, -42 for an empty text; otherwise it writes each message to its log and
answers the number of messages sent.

    sms_server.py PORT UID KEY LOGFILE
"""
import datetime
import http.server
import re
import sys
import urllib.parse


class Gateway(http.server.BaseHTTPRequestHandler):
    uid = key = log = None

    def do_GET(self):
        query = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query, keep_blank_values=True)
        value = lambda name: query.get(name, [''])[0]
        phones = [p for p in value('smsMob').split(',') if p]
        text = value('smsText')
        if value('Uid') != self.uid:
            answer = '-1'
        elif value('Key') != self.key:
            answer = '-2'
        elif not phones:
            answer = '-41'
        elif not all(re.fullmatch(r'1\d{10}', p) for p in phones):
            answer = '-4'
        elif not text:
            answer = '-42'
        else:
            with open(self.log, 'a', encoding='utf-8') as f:
                for phone in phones:
                    f.write('%s %s %s\n' % (datetime.datetime.now().isoformat(' ', 'seconds'), phone, text))
            answer = str(len(phones))
        body = answer.encode()
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


def main():
    port, Gateway.uid, Gateway.key, Gateway.log = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
    server = http.server.ThreadingHTTPServer(('127.0.0.1', port), Gateway)
    print('sms_server: listening on 127.0.0.1:%d' % port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
