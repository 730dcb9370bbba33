#!/usr/bin/env python3
"""Gateway stand-in (stubs/device): stands in for the SIP side of the gateway box, which
Test-OmOutboundCall calls at the address and port that Omg.GetUdpConnection gives (the box's
address and the sipport of its discovery answer: SIP_UDP_PORT of /etc/omg/environment, else 5066).
It runs outside the chroot, bound to the box's own address, and answers SIP over UDP (RFC 3261;
responses go back to the source address and port of the request; no retransmissions):

  INVITE   100 Trying at once, then by the state of the called number (the user part of the
           Request-URI) in <root>/etc/omg/sipnumbers, "<number> <state>" lines, read at each INVITE:
             free          180 Ringing, then 200 OK with an SDP answer: the formats of the offer
                           that the box takes (PCMU 0, PCMA 8, telephone-event), an RTP port of
                           its own; 488 Not Acceptable Here when the offer has none of them
             busy          486 Busy Here
             unavailable   480 Temporarily Unavailable
             not listed    404 Not Found
  ACK      ends the INVITE transaction (the call is up after a 200, done after a refusal)
  other    501 Not Implemented
Each call and its outcome is logged on standard output.

Usage: sipd.py --root DIR --address ADDR [--port N] [--pidfile FILE]
"""
import argparse
import os
import socket
import threading
import time
import uuid

RING_DELAY = 0.2    # seconds from 100 Trying to 180 Ringing or a refusal
ANSWER_DELAY = 0.3  # seconds from 180 Ringing to 200 OK
REFUSALS = {"busy": (486, "Busy Here"), "unavailable": (480, "Temporarily Unavailable")}
STATIC_FORMATS = {"0": "PCMU/8000", "8": "PCMA/8000"}
COMPACT = {"v": "via", "f": "from", "t": "to", "i": "call-id", "m": "contact", "l": "content-length",
           "c": "content-type"}


def read_kv(path, name, default):
    try:
        with open(path, encoding="utf-8", errors="replace") as f:
            for line in f:
                if line.startswith(name + "="):
                    return line[len(name) + 1:].strip()
    except OSError:
        pass
    return default


def parse(data):
    """(start line parts, [(lower name, value)], body) of a SIP message, or None."""
    head, sep, rest = data.partition(b"\r\n\r\n")
    lines = head.decode("utf-8", errors="replace").split("\r\n")
    start = lines[0].split(" ", 2)
    if len(start) < 3 or start[2] != "SIP/2.0":
        return None
    headers = []
    for line in lines[1:]:
        if line[:1] in (" ", "\t") and headers:
            headers[-1] = (headers[-1][0], headers[-1][1] + " " + line.strip())
        elif ":" in line:
            name, value = line.split(":", 1)
            name = name.strip().lower()
            headers.append((COMPACT.get(name, name), value.strip()))
    length = next((v for n, v in headers if n == "content-length"), "")
    body = rest[:int(length)] if length.isdigit() else rest
    return start, headers, body.decode("utf-8", errors="replace")


def uri_user(uri):
    """The user part of a SIP URI: sip:123@host -> 123."""
    uri = uri.split(":", 1)[1] if ":" in uri else uri
    return uri.split("@", 1)[0] if "@" in uri else ""


class Box:
    def __init__(self, root, address, port, sock):
        self.numbers = os.path.join(root, "etc/omg/sipnumbers")
        self.address = address
        self.port = port
        self.sock = sock
        self.lock = threading.Lock()
        self.calls = {}  # Call-ID -> final status code, until the ACK
        self.count = 0

    def state_of(self, number):
        try:
            with open(self.numbers, encoding="utf-8", errors="replace") as f:
                for line in f:
                    parts = line.split()
                    if len(parts) >= 2 and not parts[0].startswith("#") and parts[0] == number:
                        return parts[1]
        except OSError:
            pass
        return None

    def respond(self, peer, headers, code, reason, to_tag=None, sdp=None, contact=None):
        out = ["SIP/2.0 %d %s" % (code, reason)]
        for name, value in headers:
            if name == "to" and to_tag and ";tag=" not in value:
                value += ";tag=" + to_tag
            if name in ("via", "from", "to", "call-id", "cseq"):
                out.append("%s: %s" % ({"call-id": "Call-ID", "cseq": "CSeq"}.get(name, name.title()), value))
        if contact:
            out.append("Contact: <%s>" % contact)
        body = (sdp or "").encode()
        if sdp:
            out.append("Content-Type: application/sdp")
        out.append("Content-Length: %d" % len(body))
        with self.lock:
            self.sock.sendto(("\r\n".join(out) + "\r\n\r\n").encode() + body, peer)

    def answer_sdp(self, offer):
        """The SDP answer to the offer, or None when it has no format that the box takes."""
        formats, attributes = [], []
        maps = {}
        for line in offer.splitlines():
            if line.startswith("a=rtpmap:") or line.startswith("a=fmtp:"):
                pt = line.split(":", 1)[1].split(" ", 1)[0]
                maps.setdefault(pt, []).append(line)
        media = next((l for l in offer.splitlines() if l.startswith("m=audio ")), None)
        if media is None:
            return None
        for pt in media.split()[3:]:
            rtpmap = next((l for l in maps.get(pt, []) if l.startswith("a=rtpmap:")), "")
            if pt in STATIC_FORMATS or "telephone-event/" in rtpmap.lower():
                formats.append(pt)
                attributes += maps.get(pt) or ["a=rtpmap:%s %s" % (pt, STATIC_FORMATS[pt])]
        if not [pt for pt in formats if pt in STATIC_FORMATS]:
            return None
        with self.lock:
            self.count += 1
            port = 40000 + 2 * (self.count % 5000)
        sid = int(time.time())
        lines = ["v=0", "o=omgate %d %d IN IP4 %s" % (sid, sid, self.address), "s=omgate",
                 "c=IN IP4 %s" % self.address, "t=0 0", "m=audio %d RTP/AVP %s" % (port, " ".join(formats))]
        return "\r\n".join(lines + attributes + ["a=sendrecv"]) + "\r\n"

    def invite(self, peer, uri, headers, body):
        call_id = next((v for n, v in headers if n == "call-id"), "")
        number = uri_user(uri)
        tag = uuid.uuid4().hex[:12]
        self.respond(peer, headers, 100, "Trying")
        state = self.state_of(number)
        sdp = self.answer_sdp(body) if state == "free" else None
        time.sleep(RING_DELAY)
        contact = "sip:%s@%s:%d" % (number, self.address, self.port)
        if state == "free" and sdp:
            self.respond(peer, headers, 180, "Ringing", tag, contact=contact)
            time.sleep(ANSWER_DELAY)
            code, reason = 200, "OK"
        else:
            code, reason = (488, "Not Acceptable Here") if state == "free" else REFUSALS.get(state, (404, "Not Found"))
            sdp = contact = None
        self.calls[call_id] = code
        self.respond(peer, headers, code, reason, tag, sdp, contact)
        print("INVITE %s from %s:%d: %d %s" % (number, peer[0], peer[1], code, reason), flush=True)

    def ack(self, headers):
        call_id = next((v for n, v in headers if n == "call-id"), "")
        code = self.calls.pop(call_id, None)
        if code is not None:
            print("ACK %s: %s" % (call_id, "call up" if code == 200 else "refusal done"), flush=True)

    def handle(self, data, peer):
        message = parse(data)
        if message is None:
            return
        (method, uri, _), headers, body = message
        if method == "INVITE":
            self.invite(peer, uri, headers, body)
        elif method == "ACK":
            self.ack(headers)
        else:
            self.respond(peer, headers, 501, "Not Implemented")


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--root", required=True)
    ap.add_argument("--address", required=True)
    ap.add_argument("--port", type=int)
    ap.add_argument("--pidfile")
    args = ap.parse_args()
    port = args.port or int(read_kv(os.path.join(args.root, "etc/omg/environment"), "SIP_UDP_PORT", "5066"))
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind((args.address, port))
    if args.pidfile:
        with open(args.pidfile, "w") as f:
            f.write("%d\n" % os.getpid())
    box = Box(args.root, args.address, port, sock)
    print("sipd: SIP/UDP at %s:%d" % (args.address, port), flush=True)
    while True:
        data, peer = sock.recvfrom(65535)
        threading.Thread(target=box.handle, args=(data, peer), daemon=True).start()


if __name__ == "__main__":
    main()
