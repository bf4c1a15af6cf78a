#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which cannot be had on this machine.

A small TDS 7.4 listener on 127.0.0.1 for the managed SqlConnection of Mono: it answers PRELOGIN
(no encryption), LOGIN7, SQL batches, RPC calls of sp_executesql with typed parameters and the
transaction-manager requests, and hands every statement, translated from the T-SQL the program
sends, to PostgreSQL. One PostgreSQL connection per client connection carries its transaction.

    tds_server.py PORT DSN [SCHEMA.sql ...]

The schema files only teach the stand-in how the column names are written (PostgreSQL folds them).
"""
import datetime
import decimal
import re
import socket
import socketserver
import struct
import sys
import threading

import psycopg2
import psycopg2.extensions

# Text comes back as str, numbers as Decimal/int, dates as date/datetime.
psycopg2.extensions.register_type(psycopg2.extensions.UNICODE)

# Chinese_PRC_CI_AS: LCID 0x0804 (code page 936), ignore case, kana and width.
COLLATION = struct.pack('<IB', 0x0804 | (1 << 20) | (1 << 22) | (1 << 23), 0)
CODEPAGES = {0x0804: 'gbk', 0x0409: 'cp1252'}

# PostgreSQL helpers for T-SQL functions and operators that keep their T-SQL spelling.
PRELUDE = r"""
create schema if not exists tsql;
create or replace function tsql.charindex(text, text) returns int language sql immutable as 'select strpos($2, $1)';
create or replace function tsql.str(numeric) returns text language sql immutable as 'select lpad(round($1)::text, 10)';
create or replace function tsql.getdate() returns timestamp language sql as 'select localtimestamp';
create or replace function tsql.avg_acc(bigint[], integer) returns bigint[] language sql immutable
  as 'select case when $2 is null then $1 else array[$1[1] + $2, $1[2] + 1] end';
create or replace function tsql.avg_end(bigint[]) returns integer language sql immutable
  as 'select case when $1[2] = 0 then null else ($1[1] / $1[2])::integer end';
do $$ begin
  if not exists (select 1 from pg_operator where oprname = '+' and oprleft = 'text'::regtype and oprright = 'text'::regtype) then
    create operator tsql.+ (leftarg = text, rightarg = text, function = textcat);
  end if;
  if not exists (select 1 from pg_proc p join pg_namespace n on n.oid = p.pronamespace where n.nspname = 'tsql' and p.proname = 'avg') then
    create aggregate tsql.avg(integer) (sfunc = tsql.avg_acc, stype = bigint[], finalfunc = tsql.avg_end, initcond = '{0,0}');
  end if;
end $$;
"""

NAMES = {}          # lower-case identifier -> as written in the schema or the statements
NAMES_LOCK = threading.Lock()
IDENT = re.compile(r'[A-Za-z_][A-Za-z0-9_]*')


def learn_names(sql):
    with NAMES_LOCK:
        for name in IDENT.findall(strip_literals(sql)[0]):
            NAMES.setdefault(name.lower(), name)


# ---------------------------------------------------------------- T-SQL -> PostgreSQL

def strip_literals(sql):
    """Replaces each '...' literal by \x00N\x00, so that rewrites never touch data."""
    literals = []

    def keep(m):
        literals.append(m.group(0))
        return '\x00%d\x00' % (len(literals) - 1)
    return re.sub(r"'(?:[^']|'')*'", keep, sql), literals


def restore_literals(sql, literals):
    return re.sub(r'\x00(\d+)\x00', lambda m: literals[int(m.group(1))], sql)


def split_statements(sql):
    """Splits a batch at the semicolons outside literals and parentheses."""
    text, literals = strip_literals(sql)
    parts, depth, start = [], 0, 0
    for i, c in enumerate(text):
        if c == '(':
            depth += 1
        elif c == ')':
            depth -= 1
        elif c == ';' and depth == 0:
            parts.append(text[start:i])
            start = i + 1
    parts.append(text[start:])
    return [restore_literals(p, literals) for p in parts if p.strip()]


def call_args(text, open_paren):
    """The top-level arguments of the call whose '(' is at open_paren, and the index past ')'."""
    depth, args, start = 0, [], open_paren + 1
    for i in range(open_paren, len(text)):
        c = text[i]
        if c == '(':
            depth += 1
        elif c == ')':
            depth -= 1
            if depth == 0:
                args.append(text[start:i])
                return args, i + 1
        elif c == ',' and depth == 1:
            args.append(text[start:i])
            start = i + 1
    raise ValueError('unbalanced parentheses')


def rewrite_convert(text):
    """convert(varchar(N), x, 120) -> the first N characters of 'yyyy-mm-dd hh:mi:ss'."""
    while True:
        m = re.search(r'\bconvert\s*\(', text, re.I)
        if not m:
            return text
        args, end = call_args(text, m.end() - 1)
        size = re.search(r'\((\d+)\)', args[0])
        fmt = "'YYYY-MM-DD HH24:MI:SS'"
        expr = 'to_char(%s, %s)' % (args[1], fmt) if len(args) > 2 else 'cast(%s as %s)' % (args[1], args[0])
        if size and len(args) > 2:
            expr = 'left(%s, %s)' % (expr, size.group(1))
        text = text[:m.start()] + expr + text[end:]


def translate(sql):
    text, literals = strip_literals(sql)
    text = re.sub(r'\[(\w+)\]', r'\1', text)
    text = rewrite_convert(text)
    text = re.sub(r'\bisnull\s*\(', 'coalesce(', text, flags=re.I)
    text = re.sub(r'\bas\s+char\s*\)', 'as char(30))', text, flags=re.I)
    text = re.sub(r'\bnot\s+like\b', 'not ilike', text, flags=re.I)
    text = re.sub(r'(?<!not )\blike\b', 'ilike', text, flags=re.I)
    text = re.sub(r'\b(n?varchar)\s*\(\s*max\s*\)', 'text', text, flags=re.I)
    text = re.sub(r'\bnvarchar\b', 'varchar', text, flags=re.I)
    text = re.sub(r'\bdatetime\b', 'timestamp(3)', text, flags=re.I)
    text = re.sub(r'\btinyint\b', 'smallint', text, flags=re.I)
    text = re.sub(r'\bidentity\s*\(\s*\d+\s*,\s*\d+\s*\)', 'generated by default as identity', text, flags=re.I)
    top = re.match(r'(\s*select\s+)top\s+(\d+)\s+', text, re.I)
    if top:
        text = top.group(1) + text[top.end():] + ' limit ' + top.group(2)
    return restore_literals(text, literals)


def literal(value):
    if value is None:
        return 'NULL'
    if isinstance(value, int):
        return str(value)
    if isinstance(value, datetime.datetime):
        return "'%s'" % value.isoformat(' ')
    if isinstance(value, datetime.date):
        return "'%s'" % value.isoformat()
    return "'%s'" % str(value).replace("'", "''")


def bind(sql, params):
    """Puts each @name's value into the statement as a literal."""
    lower = {k.lower(): v for k, v in params.items()}
    text, literals = strip_literals(sql)

    def value(m):
        key = m.group(1).lower()
        return literal(lower[key]) if key in lower else m.group(0)
    return restore_literals(re.sub(r'@(\w+)', value, text), literals)


# ---------------------------------------------------------------- TDS encoding

def b_varchar(s):
    data = s.encode('utf-16-le')
    return bytes([len(s)]) + data


def us_varchar(s):
    return struct.pack('<H', len(s)) + s.encode('utf-16-le')


COMMANDS = {'select': 0xC1, 'insert': 0xC3, 'delete': 0xC4, 'update': 0xC5}


def done(token, status, count=0, cmd=0xC1):
    return struct.pack('<BHHQ', token, status, cmd, count)


DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x1, 0x2, 0x10, 0x20


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return struct.pack('<BH', 0xE3, len(body)) + body


def error_token(message, number=50000, severity=16):
    body = struct.pack('<iBB', number, 1, severity) + us_varchar(message[:4000]) + b_varchar('tds_server') + b_varchar('') + struct.pack('<i', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body


INT_OIDS = {20, 21, 23, 26}
NUM_OIDS = {1700}
DATE_OID, TS_OIDS = 1082, {1114, 1184}


def column_kind(col, values):
    oid = col.type_code
    if oid in INT_OIDS:
        return 'int'
    if oid in NUM_OIDS:
        scale = col.scale if col.scale is not None and col.scale >= 0 else max(
            [-v.as_tuple().exponent for v in values if v is not None and v.as_tuple().exponent < 0] or [0])
        return ('dec', min(scale, 38))
    if oid == DATE_OID:
        return 'date'
    if oid in TS_OIDS:
        return 'datetime'
    return 'nvarchar' if all(v is None or len(str(v)) <= 4000 for v in values) else 'nvarcharmax'


def type_info(kind):
    if kind == 'int':
        return b'\x26\x04'
    if kind == 'date':
        return b'\x28'
    if kind == 'datetime':
        return b'\x6f\x08'
    if kind == 'nvarchar':
        return b'\xe7' + struct.pack('<H', 8000) + COLLATION
    if kind == 'nvarcharmax':
        return b'\xe7\xff\xff' + COLLATION
    return b'\x6a\x11\x26' + bytes([kind[1]])


DAY0 = datetime.date(1, 1, 1)
DAY1900 = datetime.datetime(1900, 1, 1)


def encode_value(kind, v):
    if kind == 'nvarcharmax':
        if v is None:
            return b'\xff' * 8
        data = str(v).encode('utf-16-le')
        return struct.pack('<QI', len(data), len(data)) + data + b'\x00\x00\x00\x00' if data else struct.pack('<QI', 0, 0)
    if kind == 'nvarchar':
        if v is None:
            return b'\xff\xff'
        data = str(v).encode('utf-16-le')
        return struct.pack('<H', len(data)) + data
    if v is None:
        return b'\x00'
    if kind == 'int':
        return b'\x04' + struct.pack('<i', int(v))
    if kind == 'date':
        return b'\x03' + struct.pack('<I', (v - DAY0).days)[:3]
    if kind == 'datetime':
        if not isinstance(v, datetime.datetime):
            v = datetime.datetime(v.year, v.month, v.day)
        delta = v.replace(tzinfo=None) - DAY1900
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return b'\x08' + struct.pack('<iI', delta.days, ticks)
    scale = kind[1]
    unscaled = int(decimal.Decimal(v).scaleb(scale).to_integral_value(decimal.ROUND_HALF_UP))
    return b'\x11' + bytes([1 if unscaled >= 0 else 0]) + abs(unscaled).to_bytes(16, 'little')


def result_set(description, rows, statement):
    """COLMETADATA and ROW tokens; the column names keep the case the statement or schema wrote."""
    written = {n.lower(): n for n in IDENT.findall(strip_literals(statement)[0])}
    kinds = [column_kind(col, [r[i] for r in rows]) for i, col in enumerate(description)]
    out = bytearray(b'\x81' + struct.pack('<H', len(description)))
    for col, kind in zip(description, kinds):
        name = col.name if col.name != '?column?' else ''
        name = written.get(name, NAMES.get(name, name))
        out += struct.pack('<IH', 0, 0x09) + type_info(kind) + b_varchar(name)
    for row in rows:
        out += b'\xd1'
        for kind, v in zip(kinds, row):
            out += encode_value(kind, v)
    return bytes(out)


# ---------------------------------------------------------------- TDS decoding

class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def b_varchar(self):
        return self.take(self.unpack('<B') * 2).decode('utf-16-le')

    def plp(self):
        total = self.unpack('<Q')
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        data = bytearray()
        while True:
            size = self.unpack('<I')
            if size == 0:
                return bytes(data)
            data += self.take(size)


def decode_text(data, collation, wide):
    if data is None:
        return None
    if wide:
        return data.decode('utf-16-le')
    lcid = struct.unpack('<I', collation[:4])[0] & 0xFFFFF
    return data.decode(CODEPAGES.get(lcid, 'cp1252'), errors='replace')


def read_param_value(r):
    """Reads TYPE_INFO and the value of one RPC parameter, of the types the program sends."""
    t = r.unpack('<B')
    if t in (0x26, 0x6D, 0x6F):                              # INTN FLTN DATETIMN
        r.unpack('<B')
        size = r.unpack('<B')
        if size == 0:
            return None
        data = r.take(size)
        if t == 0x26:
            return int.from_bytes(data, 'little', signed=size > 1)
        if t == 0x6D:
            return struct.unpack('<d' if size == 8 else '<f', data)[0]
        days, ticks = struct.unpack('<iI', data)
        return DAY1900 + datetime.timedelta(days=days, seconds=ticks / 300.0)
    if t == 0x28:                                            # DATEN
        size = r.unpack('<B')
        return None if size == 0 else DAY0 + datetime.timedelta(days=int.from_bytes(r.take(3), 'little'))
    if t in (0xA7, 0xE7):                                    # BIGVARCHAR NVARCHAR
        maxlen = r.unpack('<H')
        collation = r.take(5)
        if maxlen == 0xFFFF:
            data = r.plp()
        else:
            size = r.unpack('<H')
            data = None if size == 0xFFFF else r.take(size)
        return decode_text(data, collation, t == 0xE7)
    raise ValueError('parameter type 0x%02x is not handled' % t)


def skip_all_headers(data):
    return struct.unpack('<I', data[:4])[0] if len(data) >= 4 else 0


# ---------------------------------------------------------------- the server

class Session(socketserver.BaseRequestHandler):
    dsn = None

    def setup(self):
        self.pg = None
        self.in_tran = False
        self.tran_id = 0

    def handle(self):
        self.request.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        try:
            while True:
                kind, data = self.read_message()
                if kind is None:
                    return
                try:
                    self.answer(kind, data)
                except (ValueError, KeyError, IndexError, TypeError, UnicodeError, struct.error) as e:
                    sys.stderr.write('tds_server: %r\n' % e)
                    self.send(error_token('tds_server: %s' % e) + done(0xFD, DONE_ERROR))
        except (ConnectionError, OSError):
            pass
        finally:
            if self.pg is not None:
                self.pg.close()

    def answer(self, kind, data):
        if kind == 0x12:
            self.send(self.prelogin())
        elif kind == 0x10:
            self.send(self.login())
        elif kind == 0x01:
            text = data[skip_all_headers(data):].decode('utf-16-le')
            self.send(self.run_batch(text, {}, proc=False))
        elif kind == 0x03:
            self.send(self.rpc(data))
        elif kind == 0x0E:
            self.send(self.transaction(data))
        elif kind == 0x06:
            self.send(done(0xFD, DONE_ATTN))
        else:
            self.send(error_token('request type %d is not handled' % kind) + done(0xFD, DONE_ERROR))

    def read_exact(self, n):
        buf = bytearray()
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise ConnectionError('closed')
            buf += chunk
        return bytes(buf)

    def read_message(self):
        data, kind = bytearray(), None
        while True:
            try:
                header = self.read_exact(8)
            except ConnectionError:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            data += self.read_exact(length - 8)
            if status & 0x01:
                return kind, bytes(data)

    def send(self, payload, kind=0x04):
        size = 4096 - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for n, chunk in enumerate(chunks):
            status = 0x01 if n == len(chunks) - 1 else 0x00
            self.request.sendall(struct.pack('>BBHHBB', kind, status, len(chunk) + 8, 0, (n + 1) % 256, 0) + chunk)

    def prelogin(self):
        options = [(0x00, b'\x0f\x00\x07\xd0\x00\x00'), (0x01, b'\x02'), (0x02, b'\x00'), (0x03, b''), (0x04, b'\x00')]
        offset = len(options) * 5 + 1
        head, body = bytearray(), bytearray()
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(body), len(value))
            body += value
        return bytes(head) + b'\xff' + bytes(body)

    def login(self):
        self.pg = psycopg2.connect(self.dsn)
        self.pg.autocommit = True
        with self.pg.cursor() as cur:
            cur.execute("set search_path = public, tsql, pg_catalog")
        ack = struct.pack('<B', 1) + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar('Microsoft SQL Server') + bytes([15, 0, 0, 0])
        return (envchange(1, b_varchar('master'), b_varchar('master'))
                + envchange(7, bytes([5]) + COLLATION, b'\x00')
                + envchange(4, b_varchar('4096'), b_varchar('4096'))
                + struct.pack('<BH', 0xAD, len(ack)) + ack
                + done(0xFD, 0))

    def rpc(self, data):
        r = Reader(data, skip_all_headers(data))
        size = r.unpack('<H')
        proc = r.unpack('<H') if size == 0xFFFF else r.take(size * 2).decode('utf-16-le')
        r.unpack('<H')
        values = []
        while r.pos < len(data):
            name = r.b_varchar()
            r.unpack('<B')
            values.append((name, read_param_value(r)))
        if proc not in (10, 'sp_executesql'):
            return error_token('only sp_executesql is handled') + done(0xFE, DONE_ERROR)
        params = {name.lstrip('@'): value for name, value in values[2:]}
        return self.run_batch(values[0][1], params, proc=True)

    def transaction(self, data):
        r = Reader(data, skip_all_headers(data))
        request = r.unpack('<H')
        cur = self.pg.cursor()
        if request == 5:
            cur.execute('begin')
            self.in_tran, self.tran_id = True, self.tran_id + 1
            token = envchange(8, bytes([8]) + struct.pack('<Q', self.tran_id), b'\x00')
        elif request in (7, 8):
            cur.execute('commit' if request == 7 else 'rollback')
            self.in_tran = False
            token = envchange(9 if request == 7 else 10, b'\x00', bytes([8]) + struct.pack('<Q', self.tran_id))
        else:
            return error_token('transaction request %d is not handled' % request) + done(0xFD, DONE_ERROR)
        return token + done(0xFD, 0)

    def run_batch(self, text, params, proc):
        learn_names(text)
        statements = split_statements(text)
        out = bytearray()
        token = 0xFF if proc else 0xFD
        for n, statement in enumerate(statements):
            last = n == len(statements) - 1 and not proc
            more = 0 if last else DONE_MORE
            sql = bind(translate(statement), params)
            cur = self.pg.cursor()
            try:
                if self.in_tran:
                    cur.execute('savepoint stmt')
                cur.execute(sql)
                if cur.description is not None:
                    rows = cur.fetchall()
                    out += result_set(cur.description, rows, statement)
                    out += done(token, more | DONE_COUNT, len(rows))
                else:
                    command = COMMANDS.get(statement.split(None, 1)[0].lower(), 0)
                    out += done(token, more | (DONE_COUNT if command else 0), max(cur.rowcount, 0), command)
                if self.in_tran:
                    cur.execute('release savepoint stmt')
            except psycopg2.Error as e:
                if self.in_tran:
                    cur.execute('rollback to savepoint stmt')
                message = e.diag.message_primary or str(e).strip()
                sys.stderr.write('tds_server: %s\n  in: %s\n' % (message, sql))
                out += error_token(message) + done(token, DONE_ERROR | (0 if last else DONE_MORE))
                break
            finally:
                cur.close()
        if proc:
            out += b'\x79' + struct.pack('<i', 0) + done(0xFE, 0)
        elif not statements:
            out += done(0xFD, 0)
        return bytes(out)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    port, dsn = int(sys.argv[1]), sys.argv[2]
    for path in sys.argv[3:]:
        with open(path, encoding='utf-8') as f:
            learn_names(f.read())
    conn = psycopg2.connect(dsn)
    conn.autocommit = True
    with conn.cursor() as cur:
        cur.execute(PRELUDE)
    conn.close()
    Session.dsn = dsn
    server = Server(('127.0.0.1', port), Session)
    print('tds_server: listening on 127.0.0.1:%d' % port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
