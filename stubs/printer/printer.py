# Stand-in printer: a plain local replacement for a networked printer, so that the project's
# SNMP search, MIB reads and sets run against something here. This file is its entry point and
# its SNMP side: an SNMP v1/v2c agent on UDP 161 (get, getnext, getbulk, set) that answers from
# the state it keeps (state.py); a set changes that state; a request with a wrong community gets
# no answer, as real agents do. If web.py sits beside it, web.start(state, host) brings up the
# HTTP/HTTPS/9100 side on the same state. Python 3.11 standard library only.
#
#   python3 stubs/printer/printer.py [--host 127.0.0.1] [--port 161]
import argparse
import os
import signal
import socket
import sys
import threading

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
from state import State, READ_ONLY  # noqa: E402

NO_SUCH_OBJECT, END_OF_MIB_VIEW = 0x80, 0x82
NO_SUCH_NAME, READ_ONLY_ERR, NOT_WRITABLE, NO_CREATION, BAD_VALUE = 2, 4, 17, 11, 3


# --- BER -------------------------------------------------------------------------------------
def enc_len(n):
    if n < 0x80:
        return bytes([n])
    body = n.to_bytes((n.bit_length() + 7) // 8, "big")
    return bytes([0x80 | len(body)]) + body


def tlv(tag, body):
    return bytes([tag]) + enc_len(len(body)) + body


def enc_int(value, tag=0x02, unsigned=False):
    if unsigned:
        body = value.to_bytes(max(1, (value.bit_length() + 8) // 8), "big")
    else:
        body = value.to_bytes(max(1, (value + (value < 0)).bit_length() // 8 + 1), "big", signed=True)
    return tlv(tag, body)


def enc_oid(oid):
    arcs = [int(a) for a in oid.split(".")]
    body = bytearray([arcs[0] * 40 + arcs[1]])
    for arc in arcs[2:]:
        chunk = [arc & 0x7F]
        arc >>= 7
        while arc:
            chunk.append(0x80 | (arc & 0x7F))
            arc >>= 7
        body += bytes(reversed(chunk))
    return tlv(0x06, bytes(body))


def enc_value(tag, value):
    if tag == 0x02:
        return enc_int(int(value))
    if tag in (0x41, 0x42, 0x43, 0x46):
        return enc_int(int(value), tag, unsigned=True)
    if tag == 0x06:
        return enc_oid(value)
    if tag == 0x40:
        return tlv(0x40, bytes(int(p) for p in value.split(".")))
    if tag in (0x05, 0x80, 0x81, 0x82):
        return bytes([tag, 0])
    return tlv(tag, value if isinstance(value, bytes) else str(value).encode("utf-8"))


def dec(data, pos):
    """(tag, body, next position) of the TLV at pos."""
    tag = data[pos]
    n = data[pos + 1]
    pos += 2
    if n & 0x80:
        count = n & 0x7F
        n = int.from_bytes(data[pos:pos + count], "big")
        pos += count
    return tag, data[pos:pos + n], pos + n


def dec_items(body):
    items, pos = [], 0
    while pos < len(body):
        tag, value, pos = dec(body, pos)
        items.append((tag, value))
    return items


def dec_oid(body):
    arcs = [body[0] // 40, body[0] % 40]
    value = 0
    for b in body[1:]:
        value = (value << 7) | (b & 0x7F)
        if not b & 0x80:
            arcs.append(value)
            value = 0
    return ".".join(map(str, arcs))


def dec_value(tag, body):
    if tag == 0x02:
        return int.from_bytes(body, "big", signed=True)
    if tag in (0x41, 0x42, 0x43, 0x46):
        return int.from_bytes(body, "big")
    if tag == 0x06:
        return dec_oid(body)
    if tag == 0x40:
        return ".".join(str(b) for b in body)
    if tag == 0x04:
        try:
            return body.decode("utf-8")
        except UnicodeDecodeError:
            return bytes(body)
    return bytes(body)


def oid_key(oid):
    return tuple(int(a) for a in oid.split("."))


# --- Agent -----------------------------------------------------------------------------------
class Agent:
    def __init__(self, state):
        self.state = state

    def next_oid(self, oid):
        key = oid_key(oid)
        with self.state.lock:
            later = [o for o in self.state.mib if oid_key(o) > key]
        return min(later, key=oid_key) if later else None

    def handle(self, packet):
        """The reply to one request, or None when there is none to give."""
        try:
            _, message, _ = dec(packet, 0)
            (_, ver), (_, community), (pdu_tag, pdu) = dec_items(message)
            version = int.from_bytes(ver, "big")
            if version not in (0, 1):
                return None
            (_, rid), (_, p1), (_, p2), (_, vbl) = dec_items(pdu)
            varbinds = [dec_items(vb) for _, vb in dec_items(vbl)]
            varbinds = [(dec_oid(o[1]), v[0], v[1]) for o, v in varbinds]
        except (ValueError, IndexError):
            return None
        op = pdu_tag & 0x1F
        st = self.state
        wanted = st.write_community if op == 3 else st.read_community
        if community.decode("latin-1") != wanted or op not in (0, 1, 3, 5) or (op == 5 and version == 0):
            return None
        status, index, out = 0, 0, []
        if op == 5:
            non_rep, max_rep = int.from_bytes(p1, "big"), int.from_bytes(p2, "big")
            for i, (oid, _, _) in enumerate(varbinds):
                cursor = oid
                for _ in range(1 if i < non_rep else max(max_rep, 0)):
                    nxt = self.next_oid(cursor)
                    if nxt is None:
                        out.append((cursor, END_OF_MIB_VIEW, None))
                        break
                    out.append((nxt,) + st.get(nxt))
                    cursor = nxt
        else:
            handled = set()
            for i, (oid, tag, raw) in enumerate(varbinds, 1):
                if op == 0:
                    found = st.get(oid)
                    target = oid
                elif op == 1:
                    target = self.next_oid(oid)
                    found = st.get(target) if target else None
                else:
                    target, found = oid, st.get(oid)
                    special = st.on_set(oid, dec_value(tag, raw)) if hasattr(st, "on_set") else None
                    if special is not None:
                        handled.add(oid)
                    err = special if special is not None else \
                          (NO_SUCH_NAME if version == 0 else NO_CREATION) if found is None else \
                          (NO_SUCH_NAME if version == 0 else NOT_WRITABLE) if oid in READ_ONLY else \
                          BAD_VALUE if tag != found[0] else 0
                    if err and not status:
                        status, index = err, i
                    found = (tag, dec_value(tag, raw))
                if found is None:
                    if version == 0:
                        if not status:
                            status, index = NO_SUCH_NAME, i
                        found = (0x05, None)
                    else:
                        found = (END_OF_MIB_VIEW if op == 1 else NO_SUCH_OBJECT, None)
                    target = target or oid
                out.append((target,) + found)
            if op == 3 and not status:
                for oid, tag, value in out:
                    if oid not in handled:
                        st.set(oid, value, None if tag in (0x02, 0x04) else tag)
            if status:
                out = [(oid, tag, dec_value(tag, raw)) for oid, tag, raw in varbinds]
        body = b"".join(tlv(0x30, enc_oid(oid) + enc_value(tag, value)) for oid, tag, value in out)
        pdu = tlv(0xA2, tlv(0x02, rid) + enc_int(status) + enc_int(index) + tlv(0x30, body))
        return tlv(0x30, enc_int(version) + tlv(0x04, community) + pdu)


def serve(state, host="127.0.0.1", port=161):
    """Binds UDP host:port and answers requests in a daemon thread; returns the socket."""
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind((host, port))
    agent = Agent(state)

    def loop():
        while True:
            try:
                packet, peer = sock.recvfrom(65535)
            except OSError:
                return
            reply = agent.handle(packet)
            if reply:
                sock.sendto(reply, peer)

    threading.Thread(target=loop, daemon=True).start()
    return sock


def main():
    parser = argparse.ArgumentParser(description="Stand-in printer (SNMP, and the web side when web.py is here)")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=161, help="SNMP UDP port")
    args = parser.parse_args()
    # Each address is a printer of its own: its serial and MAC end with the address's last number.
    n = int(args.host.rsplit(".", 1)[-1])
    state = State(args.host, serial="E%08d" % n, mac="00:80:77:00:00:%02X" % n)
    serve(state, args.host, args.port)
    if os.path.exists(os.path.join(os.path.dirname(os.path.abspath(__file__)), "web.py")):
        import web
        web.start(state, args.host)
    print("stand-in printer on %s (SNMP udp/%d)" % (args.host, args.port), flush=True)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
