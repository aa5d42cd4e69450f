# A plain stand-in for SQL Server, not SQL Server: it speaks just the TDS that System.Data.SqlClient
# sends for BusinessServices.Customer (prelogin, login, SQL batch, sp_executesql, begin/commit/
# rollback) on 127.0.0.1:1433, accepts any login and hands the SQL to SQLite, in a fresh temporary
# database made from src/Customers.sql at each start.
# python3 stubs/sqlserver.py            serves until interrupted
# python3 stubs/sqlserver.py CMD ARGS   serves while CMD runs, then exits with CMD's status
import os, re, socketserver, sqlite3, struct, subprocess, sys, tempfile, threading

COLLATION = bytes.fromhex('0904D00034')
TRANSACTION = struct.pack('<Q', 1)


def b_varchar(s):
    return bytes([len(s)]) + s.encode('utf-16-le')


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def done(kind, status, command, count):
    return struct.pack('<BHHQ', kind, status, command, count)


def error(message):
    text = message.encode('utf-16-le')
    body = struct.pack('<IBBH', 50000, 1, 16, len(message)) + text + b'\0\0' + struct.pack('<I', 1)
    return token(0xAA, body)


class Session(socketserver.StreamRequestHandler):

    def handle(self):
        self.db = sqlite3.connect(DATABASE, isolation_level=None, timeout=30)
        while True:
            head = self.rfile.read(8)
            if len(head) < 8:
                break
            kind, status, length = struct.unpack('>BBH', head[:4])
            data = self.rfile.read(length - 8)
            while not status & 0x01:
                status, length = struct.unpack('>xBH', self.rfile.read(8)[:4])
                data += self.rfile.read(length - 8)
            self.send(self.answer(kind, data))
        self.db.close()

    def send(self, data):
        while True:
            chunk, data = data[:4088], data[4088:]
            self.wfile.write(struct.pack('>BBHHBB', 4, 0 if data else 1, len(chunk) + 8, 0, 1, 0) + chunk)
            if not data:
                return

    def answer(self, kind, data):
        if kind == 0x12:  # PRELOGIN: version, and encryption not supported
            return struct.pack('>BHHBHHB', 0, 11, 6, 1, 17, 1, 0xFF) + bytes([16, 0, 0, 0, 0, 0, 2])
        if kind == 0x10:  # LOGIN7: any login is taken
            return (token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
                    + token(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('sqlserver.py') + bytes([16, 0, 0, 0]))
                    + done(0xFD, 0, 0, 0))
        data = data[struct.unpack('<I', data[:4])[0]:]  # skip ALL_HEADERS
        if kind == 0x01:  # SQL batch
            return self.run(data.decode('utf-16-le'), {}, 0xFD, b'')
        if kind == 0x03:  # RPC sp_executesql
            return self.rpc(data)
        if kind == 0x0E:  # transaction manager request
            request = struct.unpack('<H', data[:2])[0]
            if request == 5:
                self.db.execute('BEGIN')
                change = b'\x08\x08' + TRANSACTION + b'\x00'
            else:
                self.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
                change = bytes([9 if request == 7 else 10, 0, 8]) + TRANSACTION
            return token(0xE3, change) + done(0xFD, 0, 0, 0)

    def rpc(self, data):
        # The procedure is sent by id (10, sp_executesql), then the option flags
        position = 6 if data[:2] == b'\xff\xff' else 4 + 2 * struct.unpack('<H', data[:2])[0]
        values = []
        while position < len(data):
            size = data[position]
            name = data[position + 1:position + 1 + 2 * size].decode('utf-16-le')
            position += 1 + 2 * size + 2  # name, status flags and type
            position += 7  # max length and collation of NVARCHAR or NCHAR
            length = struct.unpack('<H', data[position:position + 2])[0]
            position += 2
            value = None
            if length != 0xFFFF:
                value = data[position:position + length].decode('utf-16-le')
                position += length
            values.append((name, value))
        parameters = dict((name[1:], value) for name, value in values[2:])
        return self.run(values[0][1], parameters, 0xFF, done(0xFE, 0, 0, 0))

    def run(self, sql, parameters, kind, end):
        # T-SQL lets DELETE leave out FROM; SQLite does not
        sql = re.sub(r'^\s*DELETE\s+(?!FROM\b)', 'DELETE FROM ', sql, flags=re.I)
        try:
            cursor = self.db.execute(sql, parameters)
        except sqlite3.Error as e:
            return error(str(e)) + done(0xFE if end else 0xFD, 2, 0, 0)
        status = 0x11 if end else 0x10  # DONE_COUNT, and DONE_MORE before the DONEPROC
        if not cursor.description:
            # The client counts rows for any command code but SELECT (0xC1)
            return done(kind, status, 0xC3, cursor.rowcount) + end
        result = struct.pack('<BH', 0x81, len(cursor.description))
        for column in cursor.description:
            result += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + b_varchar(column[0])
        rows = cursor.fetchall()
        for row in rows:
            result += b'\xD1'
            for value in row:
                if value is None:
                    result += b'\xff\xff'
                else:
                    text = str(value).encode('utf-16-le')
                    result += struct.pack('<H', len(text)) + text
        return result + done(kind, status, 0xC1, len(rows)) + end


if __name__ == '__main__':
    handle, DATABASE = tempfile.mkstemp(suffix='.db')
    os.close(handle)
    with open(os.path.join(os.path.dirname(__file__), '..', 'src', 'Customers.sql')) as schema:
        sqlite3.connect(DATABASE, isolation_level=None).executescript(schema.read())
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Session)
    server.daemon_threads = True
    threading.Thread(target=server.serve_forever, daemon=True).start()
    status = 0
    try:
        if len(sys.argv) > 1:
            status = subprocess.call(sys.argv[1:])
        else:
            threading.Event().wait()
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(DATABASE)
    sys.exit(status)
