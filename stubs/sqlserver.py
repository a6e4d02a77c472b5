#!/usr/bin/env python3
"""Stand-in SQL Server for VALTARA: a plain stand-in, not a rebuild of SQL Server.

A TDS endpoint on 127.0.0.1 that answers what System.Data.SqlClient sends for the library's own
commands: PRELOGIN (no encryption, no MARS), LOGIN7 (any login is accepted, Windows or SQL; the
database it names must exist, else error 4060), SQL batches and sp_executesql RPC calls. It keeps
the data by handing the SQL to SQLite, one file per database in the folder it is given, after the
few rewrites the library's statements need (DELETE with no FROM, @@IDENTITY, SYSDATABASES,
IDENTITY columns, CREATE DATABASE and USE). A statement SQLite can't run comes back as one error.

    python3 stubs/sqlserver.py PORT FOLDER
It prints "ready" once it listens. The library finds it through its setting
(Configuration.LocalServer = "127.0.0.1,PORT").
"""
import datetime
import decimal
import os
import re
import socket
import sqlite3
import struct
import sys
import threading

PRELOGIN, LOGIN7, SQLBATCH, RPC, REPLY = 0x12, 0x10, 0x01, 0x03, 0x04
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)
DATE_FORMAT = "%Y-%m-%d %H:%M:%S.%f"

sqlite3.register_adapter(decimal.Decimal, str)


class SqlError(Exception):
    def __init__(self, number, message):
        Exception.__init__(self, message)
        self.number = number


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status, count=0, kind=0xFD):
    return struct.pack("<BHHQ", kind, status, 0, count)


def error(number, message, severity=16):
    return token(0xAA, struct.pack("<iBB", number, 1, severity) + us_varchar(message)
                 + b_varchar("STANDIN") + b_varchar("") + struct.pack("<i", 1))


def env_change(kind, new, old):
    return token(0xE3, bytes([kind]) + new + old)


# --- values -------------------------------------------------------------------------------------
def read_value(data, pos):
    """Reads one RPC parameter's TYPE_INFO and value; returns (value, new position)."""
    kind = data[pos]
    pos += 1
    if kind in (0x26, 0x68, 0x6F):  # INTN, BITN, DATETIMN
        pos += 1
        size = data[pos]
        raw = data[pos + 1:pos + 1 + size]
        pos += 1 + size
        if size == 0:
            return None, pos
        if kind == 0x26:
            return int.from_bytes(raw, "little", signed=True), pos
        if kind == 0x68:
            return raw[0], pos
        days, ticks = struct.unpack("<iI", raw)
        moment = EPOCH + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3.0)
        return moment.strftime(DATE_FORMAT)[:23], pos
    if kind == 0x6C:  # NUMERICN
        scale = data[pos + 2]
        size = data[pos + 3]
        raw = data[pos + 4:pos + 4 + size]
        pos += 4 + size
        if size == 0:
            return None, pos
        value = decimal.Decimal(int.from_bytes(raw[1:], "little")).scaleb(-scale)
        return value if raw[0] == 1 else -value, pos
    if kind == 0xE7:  # NVARCHAR
        size = struct.unpack_from("<H", data, pos + 7)[0]  # after the max length and collation
        pos += 9
        if size == 0xFFFF:
            return None, pos
        return data[pos:pos + size].decode("utf-16-le"), pos + size
    raise SqlError(8016, "The stand-in does not take parameters of TDS type 0x%02X." % kind)


def column(name, declared):
    """TYPE_INFO for a result column, and a writer for its values."""
    declared = (declared or "").lower()
    if declared.startswith(("decimal", "numeric")) or name == "@@IDENTITY":
        sizes = re.findall(r"\d+", declared) or ["38", "0"]
        precision, scale = int(sizes[0]), int(sizes[1]) if len(sizes) > 1 else 0
        size = 5 if precision <= 9 else 9 if precision <= 19 else 13 if precision <= 28 else 17

        def write(v):
            if v is None:
                return b"\x00"
            number = int(decimal.Decimal(str(v)).scaleb(scale).to_integral_value())
            return bytes([size, 0 if number < 0 else 1]) + abs(number).to_bytes(size - 1, "little")
        return bytes([0x6A, 17, precision, scale]), write
    if declared.startswith("datetime"):
        def write(v):
            if v is None:
                return b"\x00"
            moment = datetime.datetime.strptime(v.ljust(26, "0") if "." in v else v + ".000000", DATE_FORMAT)
            delta = moment - EPOCH
            ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
            return b"\x08" + struct.pack("<iI", delta.days, ticks)
        return bytes([0x6F, 8]), write
    if declared == "bit":
        return bytes([0x68, 1]), lambda v: b"\x00" if v is None else bytes([1, 1 if v else 0])
    # int, and COUNT(...)
    return bytes([0x26, 4]), lambda v: b"\x00" if v is None else b"\x04" + struct.pack("<i", v)


# --- a client's session -------------------------------------------------------------------------
class Session:
    def __init__(self, server, sock):
        self.server, self.sock = server, sock
        self.database, self.db = None, None

    def receive(self):
        kind, payload = None, b""
        while True:
            header = self.recv_exactly(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            payload += self.recv_exactly(length - 8)
            if status & 0x01:
                return kind, payload

    def recv_exactly(self, size):
        data = b""
        while len(data) < size:
            chunk = self.sock.recv(size - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload):
        self.sock.sendall(struct.pack(">BBHHBB", REPLY, 1, len(payload) + 8, 0, 1, 0) + payload)

    def run(self):
        try:
            while True:
                kind, payload = self.receive()
                if kind is None:
                    return
                if kind == PRELOGIN:
                    # VERSION, ENCRYPTION (not supported) and MARS (off)
                    self.send(bytes([0, 0, 16, 0, 6, 1, 0, 22, 0, 1, 4, 0, 23, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0]))
                elif kind == LOGIN7:
                    self.send(self.login(payload))
                elif kind == SQLBATCH:
                    self.send(self.batch(self.skip_headers(payload).decode("utf-16-le"), {}, False))
                elif kind == RPC:
                    self.send(self.rpc(self.skip_headers(payload)))
                else:
                    self.send(error(8009, "The stand-in does not take TDS packets of type %d." % kind) + done(DONE_ERROR))
        except (OSError, ConnectionError):
            pass
        finally:
            self.sock.close()
            if self.db:
                self.db.close()

    @staticmethod
    def skip_headers(payload):
        return payload[struct.unpack_from("<I", payload, 0)[0]:]

    def login(self, payload):
        version = struct.unpack_from("<I", payload, 4)[0]
        offset, length = struct.unpack_from("<HH", payload, 68)
        database = payload[offset:offset + 2 * length].decode("utf-16-le") or "master"
        try:
            self.use(database, 4060)
        except SqlError as e:
            return error(e.number, str(e), 11) + done(DONE_ERROR)
        return (env_change(1, b_varchar(database), b_varchar("master"))
                + env_change(7, bytes([5]) + COLLATION, b"\x00")
                + token(0xAD, bytes([1]) + struct.pack(">I", version) + b_varchar("Stand-in SQL Server") + bytes([11, 0, 0, 0]))
                + env_change(4, b_varchar("4096"), b_varchar("4096"))
                + done(0))

    def use(self, database, number):
        path = self.server.path(database)
        if database.lower() != "master" and not os.path.exists(path):
            if number == 4060:
                raise SqlError(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database)
            raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % database)
        if self.db:
            self.db.close()
        self.database = database
        self.db = sqlite3.connect(path if database.lower() != "master" else ":memory:", isolation_level=None,
                                  check_same_thread=False, timeout=10)

    def rpc(self, data):
        if struct.unpack_from("<HH", data, 0) != (0xFFFF, 10):  # sp_executesql, by its id
            return error(2812, "The stand-in takes sp_executesql calls only.") + done(DONE_ERROR, kind=0xFE)
        pos, parameters = 6, []  # after the option flags
        try:
            while pos < len(data):
                size = data[pos]
                name = data[pos + 1:pos + 1 + 2 * size].decode("utf-16-le")
                pos += 1 + 2 * size + 1  # name, status flags
                value, pos = read_value(data, pos)
                parameters.append((name.lstrip("@"), value))
        except SqlError as e:
            return error(e.number, str(e)) + done(DONE_ERROR, kind=0xFE)
        statement = parameters[0][1]
        values = dict(parameters[2:])
        return self.batch(statement, values, True) + b"\x79" + struct.pack("<i", 0) + done(0, kind=0xFE)

    def batch(self, sql, values, in_procedure):
        statements = [s for s in split_statements(sql) if s.strip()]
        reply = b""
        for number, statement in enumerate(statements):
            more = DONE_MORE if in_procedure or number < len(statements) - 1 else 0
            kind = 0xFF if in_procedure else 0xFD
            try:
                reply += self.execute(statement, values, more, kind)
            except (SqlError, sqlite3.Error) as e:
                return reply + error(getattr(e, "number", 50000), str(e)) + done(more | DONE_ERROR, kind=kind)
        return reply or done(0)

    def execute(self, statement, values, more, kind):
        text = statement.strip()
        create = re.match(r"CREATE\s+DATABASE\s+\[?(\w+)\]?\s*$", text, re.I)
        if create:
            self.server.create_database(create.group(1))
            return done(more, kind=kind)
        use = re.match(r"USE\s+\[?(\w+)\]?\s*$", text, re.I)
        if use:
            old = self.database
            self.use(use.group(1), 911)
            return env_change(1, b_varchar(self.database), b_varchar(old)) + done(more, kind=kind)
        text = rewrite(text)
        if re.search(r"\bsysdatabases\b", text, re.I):
            self.db.execute("CREATE TEMP TABLE IF NOT EXISTS sysdatabases (name TEXT)")
            self.db.execute("DELETE FROM temp.sysdatabases")
            self.db.executemany("INSERT INTO temp.sysdatabases VALUES (?)", [(n,) for n in self.server.databases()])
        cursor = self.db.execute(text, {k: v for k, v in values.items() if "@" + k.lower() in text.lower()})
        if cursor.description is None:
            return done(more | DONE_COUNT, max(cursor.rowcount, 0), kind)
        rows = cursor.fetchall()
        names = [d[0] for d in cursor.description]
        declared = self.declared_types()
        columns = [column(n, declared.get(n.lower())) for n in names]
        reply = b"\x81" + struct.pack("<H", len(names))
        for (info, _), name in zip(columns, names):
            reply += struct.pack("<IH", 0, 0x0001) + info + b_varchar("" if name == "@@IDENTITY" else name)
        for row in rows:
            reply += b"\xd1" + b"".join(write(v) for (_, write), v in zip(columns, row))
        return reply + done(more | DONE_COUNT, len(rows), kind)

    def declared_types(self):
        types = {}
        for (table,) in self.db.execute("SELECT name FROM sqlite_master WHERE type = 'table'").fetchall():
            for info in self.db.execute("PRAGMA table_info([%s])" % table).fetchall():
                types[info[1].lower()] = info[2]
        return types


def split_statements(sql):
    parts, current, quoted = [], "", False
    for char in sql:
        if char == "'":
            quoted = not quoted
        if char == ";" and not quoted:
            parts.append(current)
            current = ""
        else:
            current += char
    return parts + [current]


def rewrite(sql):
    sql = re.sub(r"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", sql, flags=re.I)
    sql = re.sub(r"SELECT\s+@@IDENTITY", 'SELECT last_insert_rowid() AS "@@IDENTITY"', sql, flags=re.I)
    sql = re.sub(r"\b\w+\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", sql, flags=re.I)
    return re.sub(r"\[?dbo\]?\.", "", sql, flags=re.I)


class Server:
    def __init__(self, folder):
        self.folder = folder
        self.lock = threading.Lock()

    def path(self, database):
        return os.path.join(self.folder, database.lower() + ".db")

    def databases(self):
        return ["master"] + [f[:-3] for f in sorted(os.listdir(self.folder)) if f.endswith(".db")]

    def create_database(self, name):
        with self.lock:
            if name.lower() in self.databases():
                raise SqlError(1801, "Database '%s' already exists. Choose a different database name." % name)
            sqlite3.connect(self.path(name)).close()


def main():
    if len(sys.argv) != 3 or not sys.argv[1].isdigit():
        sys.exit(__doc__)
    os.makedirs(sys.argv[2], exist_ok=True)
    server = Server(sys.argv[2])
    listener = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind(("127.0.0.1", int(sys.argv[1])))
    listener.listen(16)
    print("ready", flush=True)
    while True:
        sock, _ = listener.accept()
        threading.Thread(target=Session(server, sock).run, daemon=True).start()


if __name__ == "__main__":
    main()
