#!/usr/bin/env python3
"""Stand-in for SQL Server, for the back end's MSSqlDaoFactory: not SQL Server.

A small TDS 7.4 server on a loopback port, written from the public protocol documentation (MS-TDS)
and from what the MSSql DAOs send. It answers the PRELOGIN that encryption is not supported (so
no TLS is spoken), accepts any login, creates the tables from the schema script at start and runs
the statements on an in-memory SQLite database: SQL batches, and RPC sp_executesql for commands
with parameters (int, nvarchar, datetime, money). Rows come back with int, nvarchar, datetime and
money columns, with the rows affected, and SQLite's errors come back as SQL errors.

Usage: python3 stubs/tds_server.py [PORT [SCHEMA]]   (default 14330, the MSSql schema script)
"""
import os, re, socketserver, sqlite3, struct, sys, threading
from datetime import datetime, timedelta
from decimal import Decimal

SCHEMA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "DataAccessLayer", "MSSql", "Schema.sql")
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])   # Latin1_General, case-insensitive
EPOCH = datetime(1900, 1, 1)
INTN, MONEYN, DATETIMN, NVARCHAR = 0x26, 0x6E, 0x6F, 0xE7
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x1, 0x2, 0x10, 0x20
CURCMD = {"select": 0xC1, "insert": 0xC3, "delete": 0xC4, "update": 0xC5}
PACKET = 4096

sqlite3.register_adapter(datetime, lambda d: d.isoformat(" "))
sqlite3.register_adapter(Decimal, str)
sqlite3.register_converter("datetime", lambda b: datetime.fromisoformat(b.decode()))
sqlite3.register_converter("money", lambda b: Decimal(b.decode()))


def translate(sql):
    """What SQLite lacks for the given T-SQL: scope_identity() and IDENTITY keys."""
    sql = re.sub(r"(?i)\bscope_identity\(\)", "last_insert_rowid()", sql)
    return re.sub(r"(?i)\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+primary\s+key", "INTEGER PRIMARY KEY AUTOINCREMENT", sql)


def split_batch(sql):
    """T-SQL lets statements follow each other without a semicolon; SQLite runs one at a time."""
    statements, start, depth = [], 0, 0
    for m in re.finditer(r"'(?:[^']|'')*'|\[[^\]]*\]|[@#\w]+|[();]", sql):
        tok = m.group().lower()
        depth += (tok == "(") - (tok == ")")
        if depth == 0 and (tok == ";" or tok in CURCMD):
            if sql[start:m.start()].strip():
                statements.append(sql[start:m.start()].strip())
            start = m.end() if tok == ";" else m.start()
    if sql[start:].strip():
        statements.append(sql[start:].strip())
    return statements


def b_varchar(s):
    return bytes([len(s)]) + s.encode("utf-16-le")


def done(token, status, curcmd=0, count=0):
    return struct.pack("<BHHQ", token, status, curcmd, count)


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
    body += b_varchar("stub") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body


def column_type(values):
    """The TDS type of a result column, from its first non-NULL value; all NULL reads as nvarchar."""
    value = next((v for v in values if v is not None), "")
    if isinstance(value, int):
        return INTN, bytes([4])
    if isinstance(value, Decimal):
        return MONEYN, bytes([8])
    if isinstance(value, datetime):
        return DATETIMN, bytes([8])
    return NVARCHAR, struct.pack("<H", 8000) + COLLATION


def encode(tds_type, value):
    if value is None:
        return b"\xff\xff" if tds_type == NVARCHAR else b"\x00"
    if tds_type == INTN:
        return b"\x04" + struct.pack("<i", value)
    if tds_type == MONEYN:
        n = int((value * 10000).to_integral_value())
        return b"\x08" + struct.pack("<iI", n >> 32, n & 0xFFFFFFFF)
    if tds_type == DATETIMN:
        delta = value - EPOCH
        return b"\x08" + struct.pack("<iI", delta.days, round((delta.seconds + delta.microseconds / 1e6) * 300))
    data = str(value).encode("utf-16-le")
    return struct.pack("<H", len(data)) + data


def result_set(cursor, rows):
    columns = [column_type([r[i] for r in rows]) for i in range(len(cursor.description))]
    out = bytearray(struct.pack("<BH", 0x81, len(columns)))
    for (tds_type, info), desc in zip(columns, cursor.description):
        out += struct.pack("<IHB", 0, 0x0001, tds_type) + info + b_varchar(desc[0])
    for row in rows:
        out += b"\xD1" + b"".join(encode(t, v) for (t, _), v in zip(columns, row))
    return bytes(out)


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack("<" + fmt, self.take(struct.calcsize("<" + fmt)))

    def text(self, nchars):
        return self.take(2 * nchars).decode("utf-16-le")

    def param(self):
        """One RPC parameter: name, status flags, TYPE_INFO and value."""
        name = self.text(self.unpack("B")[0])
        status, tds_type = self.unpack("BB")
        if tds_type in (INTN, MONEYN, DATETIMN):
            self.take(1)
            data = self.take(self.unpack("B")[0])
            if not data:
                value = None
            elif tds_type == INTN:
                value = int.from_bytes(data, "little", signed=True)
            elif tds_type == MONEYN:
                high, low = struct.unpack("<iI", data)
                value = Decimal((high << 32) | low) / 10000
            else:
                days, ticks = struct.unpack("<iI", data)
                value = EPOCH + timedelta(days=days, milliseconds=round(ticks * 10 / 3))
        elif tds_type == NVARCHAR:
            maxlen = self.unpack("H")[0]
            self.take(5)
            if maxlen == 0xFFFF:  # nvarchar(max): chunks after the total length
                total, chunks = self.unpack("Q")[0], []
                while total != 0xFFFFFFFFFFFFFFFF:
                    size = self.unpack("I")[0]
                    if not size:
                        break
                    chunks.append(self.take(size))
                value = None if total == 0xFFFFFFFFFFFFFFFF else b"".join(chunks).decode("utf-16-le")
            else:
                size = self.unpack("H")[0]
                value = None if size == 0xFFFF else self.take(size).decode("utf-16-le")
        else:
            raise ValueError("parameter type 0x%02X is not supported by the stand-in" % tds_type)
        return name, status, value


class Database:
    def __init__(self, schema):
        self.lock = threading.Lock()
        self.db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None,
                                  detect_types=sqlite3.PARSE_DECLTYPES)
        with open(schema) as f:
            for statement in split_batch(f.read()):
                self.db.execute(translate(statement))

    def run(self, sql, params, rpc):
        """Runs a batch statement by statement and returns the response tokens."""
        results, failure = [], None
        with self.lock:
            try:
                for statement in split_batch(sql):
                    cursor = self.db.execute(translate(statement), params)
                    curcmd = CURCMD.get(statement.split(None, 1)[0].lower(), 0)
                    if cursor.description is None:
                        results.append((b"", curcmd, cursor.rowcount))
                    else:
                        rows = cursor.fetchall()
                        results.append((result_set(cursor, rows), curcmd, len(rows)))
            except (sqlite3.Error, ValueError) as e:
                failure = error(str(e))
        out = b""
        for i, (tokens, curcmd, count) in enumerate(results):
            more = rpc or failure or i < len(results) - 1
            out += tokens + done(DONEINPROC if rpc else DONE, DONE_COUNT | (DONE_MORE if more else 0), curcmd, count)
        if failure:
            return out + failure + done(DONEPROC if rpc else DONE, DONE_ERROR)
        if rpc:
            return out + struct.pack("<Bi", 0x79, 0) + done(DONEPROC, 0)
        return out or done(DONE, 0)


class Handler(socketserver.BaseRequestHandler):
    def receive(self):
        """One client message, put together from its packets; None once the client has gone."""
        data = bytearray()
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            data += self.read(length - 8) or b""
            if status & 0x01:
                return kind, bytes(data)

    def read(self, n):
        buf = bytearray()
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return bytes(buf)

    def send(self, payload):
        chunks = [payload[i:i + PACKET - 8] for i in range(0, len(payload), PACKET - 8)] or [b""]
        for i, chunk in enumerate(chunks):
            self.request.sendall(struct.pack(">BBHHBB", 4, int(i == len(chunks) - 1), len(chunk) + 8, 0, i + 1, 0) + chunk)

    def handle(self):
        database = self.server.database
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:     # PRELOGIN: version, encryption not supported, no instance, MARS off
                options = [(0, struct.pack(">IH", 0x0B000000, 0)), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
                offset, head, body = 5 * len(options) + 1, b"", b""
                for token, value in options:
                    head += struct.pack(">BHH", token, offset + len(body), len(value))
                    body += value
                self.send(head + b"\xff" + body)
            elif kind == 0x10:   # LOGIN7: any login is accepted
                ack = struct.pack("<B", 1) + bytes([0x74, 0, 0, 4]) + b_varchar("stub") + bytes([11, 0, 0, 0])
                envchange = bytes([7, 5]) + COLLATION + b"\x00"
                self.send(struct.pack("<BH", 0xE3, len(envchange)) + envchange
                          + struct.pack("<BH", 0xAD, len(ack)) + ack + done(DONE, 0))
            elif kind == 0x01:   # SQL batch, after ALL_HEADERS
                skip = struct.unpack("<I", data[:4])[0]
                self.send(database.run(data[skip:].decode("utf-16-le"), {}, False))
            elif kind == 0x03:   # RPC: sp_executesql (stmt, params declaration, values)
                r = Reader(data, struct.unpack("<I", data[:4])[0])
                name_len = r.unpack("H")[0]
                proc = r.unpack("H")[0] if name_len == 0xFFFF else r.text(name_len)
                r.take(2)
                try:
                    if proc not in (10, "sp_executesql"):
                        raise ValueError("only sp_executesql is supported by the stand-in")
                    params = []
                    while r.pos < len(data):
                        params.append(r.param())
                    # A parameter sent as "default" carries no value: it stays unbound, as not supplied.
                    values = {n[1:]: v for n, status, v in params[2:] if not status & 0x02}
                    self.send(database.run(params[0][2], values, True))
                except ValueError as e:
                    self.send(error(str(e)) + done(DONEPROC, DONE_ERROR))
            elif kind == 0x06:   # attention: acknowledged
                self.send(done(DONE, DONE_ATTN))


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 14330
    server = Server(("127.0.0.1", port), Handler)
    server.database = Database(sys.argv[2] if len(sys.argv) > 2 else SCHEMA)
    print("SQL Server stand-in listening on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()
