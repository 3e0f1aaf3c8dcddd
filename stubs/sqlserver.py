#!/usr/bin/env python3
# Stand-in for SQL Server: speaks TDS to the page's System.Data.SqlClient on 127.0.0.1:1433 and
# keeps the rows in an in-memory SQLite database made from the schema file that it is given.
# It translates only the SQL that the page sends: CONVERT(DATETIME, @p, 103), and answers every
# column as a DATETIME, as all of the table's columns are.
import re, socketserver, sqlite3, struct, sys, threading
from datetime import datetime

BASE = datetime(1900, 1, 1)
COLLATION = b'\x09\x04\xd0\x00\x34'
CONVERT = re.compile(r'CONVERT\s*\(\s*DATETIME\s*,\s*@(\w+)\s*,\s*103\s*\)', re.I)


class SqlError(Exception):
    def __init__(self, number, message):
        super().__init__(message)
        self.number = number


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16le')


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(status=0, count=0):
    return b'\xfd' + struct.pack('<HHQ', status, 0, count)


def convert_103(text):
    """CONVERT(DATETIME, text, 103): dd/mm/yyyy, a time alone, or empty text."""
    text = text.strip()
    if not text:
        return str(BASE)
    for form in ('%d/%m/%Y', '%H:%M', '%H:%M:%S'):
        try:
            return str(datetime.strptime(text, form))
        except ValueError:
            pass
    raise SqlError(241, 'Conversion failed when converting date and/or time from character string.')


class Database:
    def __init__(self, schema):
        self.db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
        self.db.executescript(schema)
        self.lock = threading.Lock()

    def run(self, sql, values):
        """Runs one statement and answers with its columns and rows, or its row count, or an error."""
        try:
            converted = set(CONVERT.findall(sql))
            values = {name: convert_103(value or '') if name in converted else value for name, value in values.items()}
            with self.lock:
                cursor = self.db.execute(CONVERT.sub(r'@\1', sql), values)
                rows = cursor.fetchall()
        except SqlError as e:
            return self.error(e.number, str(e))
        except sqlite3.Error as e:
            return self.error(50000, str(e))
        if not cursor.description:
            return done(0x10, max(cursor.rowcount, 0))
        answer = b'\x81' + struct.pack('<H', len(cursor.description))
        for column in cursor.description:
            answer += struct.pack('<IH', 0, 1) + b'\x6f\x08' + b_varchar(column[0])
        for row in rows:
            answer += b'\xd1' + b''.join(map(self.value, row))
        return answer + done(0x10, len(rows))

    @staticmethod
    def value(v):
        t = datetime.fromisoformat(v) - BASE
        return b'\x08' + struct.pack('<iI', t.days, t.seconds * 300)

    @staticmethod
    def error(number, message):
        body = struct.pack('<iBB', number, 1, 16) + struct.pack('<H', len(message)) + message.encode('utf-16le')
        return token(0xAA, body + b_varchar('sqlserver.py') + b_varchar('') + struct.pack('<i', 1)) + done(0x02)


def rpc_parameters(p):
    """The parameters of an sp_executesql call, all NVARCHAR: [(name, value)]."""
    found = []
    i = struct.unpack_from('<I', p)[0] + 4 + 2  # ALL_HEADERS, 0xFFFF and procedure id, option flags
    while i < len(p):
        n = p[i]
        name = p[i + 1:i + 1 + 2 * n].decode('utf-16le')
        i += 1 + 2 * n + 1 + 1  # name, status, type 0xE7
        size = struct.unpack_from('<H', p, i)[0]
        i += 2 + 5
        if size == 0xFFFF:
            total = struct.unpack_from('<Q', p, i)[0]
            i += 8
            data = None if total == 0xFFFFFFFFFFFFFFFF else b''
            while data is not None:
                chunk = struct.unpack_from('<I', p, i)[0]
                data, i = data + p[i + 4:i + 4 + chunk], i + 4 + chunk
                if not chunk:
                    break
        else:
            length = struct.unpack_from('<H', p, i)[0]
            data = None if length == 0xFFFF else p[i + 2:i + 2 + length]
            i += 2 + (0 if data is None else length)
        found.append((name, None if data is None else data.decode('utf-16le')))
    return found


class Connection(socketserver.StreamRequestHandler):
    def message(self):
        kind, payload, status = None, b'', 0
        while not status & 1:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None, None
            kind, status, length = struct.unpack('>BBH', header[:4])
            payload += self.rfile.read(length - 8)
        return kind, payload

    def send(self, payload):
        for n, start in enumerate(range(0, len(payload), 4088)):
            part = payload[start:start + 4088]
            last = 1 if start + 4088 >= len(payload) else 0
            self.wfile.write(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, n + 1, 0) + part)

    def handle(self):
        while True:
            kind, p = self.message()
            if kind is None:
                return
            if kind == 0x12:  # PRELOGIN: VERSION, ENCRYPTION not supported
                self.send(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes([15, 0, 0, 0, 0, 0]) + b'\x02')
            elif kind == 0x10:  # LOGIN7: any login
                self.send(token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
                          + token(0xAD, b'\x01\x74\x00\x00\x04' + b_varchar('sqlserver.py') + bytes(4)) + done())
            elif kind == 0x01:  # SQL batch
                self.send(self.server.database.run(p[struct.unpack_from('<I', p)[0]:].decode('utf-16le'), {}))
            elif kind == 0x03:  # RPC: sp_executesql
                parameters = rpc_parameters(p)
                values = {name.lstrip('@'): value for name, value in parameters[2:]}
                self.send(self.server.database.run(parameters[0][1], values))


if __name__ == '__main__':
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection)
    server.database = Database(open(sys.argv[1], encoding='utf-8').read())
    server.serve_forever()
