"""Stand-in for SQL Server: a small TDS 7.4 server for System.Data.SqlClient, running each
statement on SQLite. In a Name..table name, Name is the SQLite file Name.db in the data folder.

Usage: python3 stubs/sqlserver.py PORT DATA_FOLDER [SCRIPT.sql ...]; scripts run at start, and one
that fails, as a CREATE TABLE of a table that is there, is reported and passed over."""
import os, re, socketserver, sqlite3, struct, sys

PORT, DATA = int(sys.argv[1]), sys.argv[2]
COLLATION = b"\x09\x04\xd0\x00\x34"


def connect():
    return sqlite3.connect(":memory:", isolation_level=None)


def execute(db, sql, args=()):
    attached = {row[1] for row in db.execute("PRAGMA database_list")}
    for name in set(re.findall(r"(\w+)\.\.", sql)) - attached:
        db.execute("ATTACH DATABASE ? AS " + name, (os.path.join(DATA, name + ".db"),))
    return db.execute(re.sub(r"(\w+)\.\.", r"\1.", sql), args)


def text(value, size=1):
    data = value.encode("utf-16le")
    return len(value).to_bytes(size, "little") + data


def done(status, count):
    return b"\xfd" + struct.pack("<HHQ", status, 0, count)


def results(cursor):
    if cursor.description is None:
        return done(0x10, max(cursor.rowcount, 0))
    out = b"\x81" + struct.pack("<H", len(cursor.description))
    for column in cursor.description:
        out += struct.pack("<IHBH", 0, 1, 0xE7, 8000) + COLLATION + text(column[0])
    rows = cursor.fetchall()
    for row in rows:
        out += b"\xd1"
        for value in row:
            if value is None:
                out += b"\xff\xff"
            else:
                data = str(value).encode("utf-16le")
                out += struct.pack("<H", len(data)) + data
    return out + done(0x10, len(rows))


def rpc(data):
    """Reads sp_executesql's statement and NVARCHAR parameters from an RPC request."""
    i = 4 if data[:2] == b"\xff\xff" else 2 + 2 * struct.unpack_from("<H", data)[0]
    i += 2
    values = []
    while i < len(data):
        name = data[i + 1:i + 1 + 2 * data[i]].decode("utf-16le")
        i += 1 + 2 * data[i] + 1 + 1 + 2 + 5
        size = struct.unpack_from("<H", data, i)[0]
        values.append((name[1:], None if size == 0xFFFF else data[i + 2:i + 2 + size].decode("utf-16le")))
        i += 2 + (0 if size == 0xFFFF else size)
    return values[0][1], dict(values[2:])


class Handler(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b""
        while len(data) < size:
            part = self.request.recv(size - len(data))
            if not part:
                raise EOFError
            data += part
        return data

    def message(self):
        kind, data, status = None, b"", 0
        while not status & 1:
            kind, status, length = struct.unpack(">BBH", self.read(8)[:4])
            data += self.read(length - 8)
        return kind, data

    def send(self, kind, data):
        chunks = [data[i:i + 4088] for i in range(0, len(data), 4088)] or [b""]
        for n, chunk in enumerate(chunks):
            last = n == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", kind, last, len(chunk) + 8, 0, n + 1, 0) + chunk)

    def handle(self):
        db = connect()
        try:
            while True:
                kind, data = self.message()
                if kind == 0x12:
                    self.send(4, b"\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff\x0e\x00\x00\x00\x00\x00\x02")
                elif kind == 0x10:
                    ack = b"\x01\x74\x00\x00\x04" + text("stand-in") + b"\x0e\x00\x00\x00"
                    collation = b"\xe3\x08\x00\x07\x05" + COLLATION + b"\x00"
                    self.send(4, collation + b"\xad" + struct.pack("<H", len(ack)) + ack + done(0, 0))
                else:
                    body = data[struct.unpack_from("<I", data)[0]:]
                    try:
                        if kind == 0x03:
                            self.send(4, results(execute(db, *rpc(body))))
                        else:
                            self.send(4, results(execute(db, body.decode("utf-16le"))))
                    except sqlite3.Error as e:
                        error = struct.pack("<IBB", 50000, 1, 16) + text(str(e), 2) + text("") + text("") + b"\0" * 4
                        self.send(4, b"\xaa" + struct.pack("<H", len(error)) + error + done(0x02, 0))
        except (EOFError, ConnectionError):
            pass


if __name__ == "__main__":
    os.makedirs(DATA, exist_ok=True)
    for script in sys.argv[3:]:
        try:
            with open(script) as f:
                execute(connect(), f.read())
        except sqlite3.Error as e:
            print(script + ": " + str(e))
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    with socketserver.ThreadingTCPServer(("127.0.0.1", PORT), Handler) as server:
        server.serve_forever()
