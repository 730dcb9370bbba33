#!/usr/bin/env python3
"""Gateway stand-in (stubs/device): stands in for the UDP side of the gateway box, i.e. the
discovery and UDP commands that ZendaBex.Omg sends (Omg(...) discovery, GetOmAllBoxes,
DoCmdUdp, GetUdpConnection). It runs outside the chroot, bound to the box's own address.

Protocol (UTF-8 text, one request per datagram, one answer per request, no retries on the box side;
the answer goes back to the source address and port of the request, so the client may bind any
local port, e.g. 0, but not the box's port on the same address):

  Discovery request:   OMG DISCOVER
  Answer:              OMG BOX\n
                       serial=<EEPROM SERIAL_NUMBER>\n
                       ip=<the box's address>\n
                       hostname=<content of /etc/hostname>\n
                       sshport=<SSH port>\n
                       sipport=<SIP_UDP_PORT of the environment store, else 5066>\n
    Lines after the first are NAME=VALUE; a client ignores names it does not know. The client sends
    the request to the discovery address (a setting; broadcast on a real network, the stand-in's
    address here, or 127.255.255.255: a box on a loopback address also takes requests sent to that
    broadcast address, so every box running on this machine answers), collects answers until its
    timeout, and picks the box whose serial or ip equals its identity. GetUdpConnection = (ip, sipport).

  Command request:     OMG CMD <tag> <command line>
  Answer:              OMG RESULT <tag> <exit code>\n<standard output of the command>
    <tag> is any word without spaces chosen by the client (e.g. a counter) and echoed back, so late
    answers to an earlier request can be told apart. The command line runs in the box's shell
    (/bin/sh -c, environment store loaded) as the box's admin user, like over SSH; standard error
    is dropped; output beyond 60000 bytes is cut; a command running longer than 10 s is killed
    (exit code 124).

  Anything else:       OMG ERROR <reason>

Usage: omgudp.py --root DIR --address ADDR --ssh-port N --user NAME [--pidfile FILE]
"""
import argparse
import os
import pwd
import select
import signal
import socket
import subprocess
import threading

MAX_OUTPUT = 60000
CMD_TIMEOUT = 10


def read_kv(path, name, default=""):
    try:
        with open(path, encoding="utf-8", errors="replace") as f:
            for line in f:
                if line.startswith(name + "="):
                    return line[len(name) + 1:].rstrip("\r\n")
    except OSError:
        pass
    return default


def read_first_line(path, default=""):
    try:
        with open(path, encoding="utf-8", errors="replace") as f:
            return f.readline().strip()
    except OSError:
        return default


class Box:
    def __init__(self, args):
        self.root = args.root
        self.address = args.address
        self.ssh_port = args.ssh_port
        self.user = pwd.getpwnam(args.user)

    def discover(self):
        r = self.root
        sip = read_kv(os.path.join(r, "etc/omg/environment"), "SIP_UDP_PORT", "5066")
        return ("OMG BOX\n"
                "serial=%s\nip=%s\nhostname=%s\nsshport=%d\nsipport=%s\n" % (
                    read_kv(os.path.join(r, "etc/omg/eeprom"), "SERIAL_NUMBER"),
                    self.address, read_first_line(os.path.join(r, "etc/hostname")),
                    self.ssh_port, sip))

    def run(self, command):
        u = self.user

        def enter():
            os.chroot(self.root)
            os.chdir("/")
            os.setgroups([u.pw_gid])
            os.setgid(u.pw_gid)
            os.setuid(u.pw_uid)

        env = {"HOME": u.pw_dir, "USER": u.pw_name, "LOGNAME": u.pw_name, "SHELL": "/bin/sh",
               "PATH": "/usr/bin:/bin:/usr/sbin:/sbin"}
        p = subprocess.Popen(["/bin/sh", "-c", command], stdin=subprocess.DEVNULL,
                             stdout=subprocess.PIPE, stderr=subprocess.DEVNULL, env=env,
                             preexec_fn=enter, start_new_session=True)
        try:
            out = p.communicate(timeout=CMD_TIMEOUT)[0]
            return p.returncode, out
        except subprocess.TimeoutExpired:
            os.killpg(p.pid, signal.SIGKILL)  # the command and whatever it started
            return 124, p.communicate()[0]

    def answer(self, data):
        text = data.decode("utf-8", errors="replace").rstrip("\r\n")
        if text == "OMG DISCOVER" or text.startswith("OMG DISCOVER "):
            return self.discover().encode()
        if text.startswith("OMG CMD "):
            parts = text.split(" ", 3)
            if len(parts) < 4 or not parts[2] or not parts[3].strip():
                return b"OMG ERROR expected: OMG CMD <tag> <command>"
            rc, out = self.run(parts[3])
            return ("OMG RESULT %s %d\n" % (parts[2], rc)).encode() + out[:MAX_OUTPUT]
        return b"OMG ERROR unknown request"


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--root", required=True)
    ap.add_argument("--address", required=True)
    ap.add_argument("--ssh-port", type=int, default=22)
    ap.add_argument("--user", required=True)
    ap.add_argument("--pidfile")
    args = ap.parse_args()
    box = Box(args)
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind((args.address, 7770))
    socks = [sock]
    if args.address.startswith("127."):
        # the loopback broadcast reaches every box of this machine that listens on it
        bcast = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        bcast.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        bcast.bind(("127.255.255.255", 7770))
        socks.append(bcast)
    if args.pidfile:
        with open(args.pidfile, "w") as f:
            f.write("%d\n" % os.getpid())
    lock = threading.Lock()

    def serve(data, peer):
        try:
            reply = box.answer(data)
        except Exception as e:  # an answer is always sent
            reply = ("OMG ERROR %s" % e).encode()
        with lock:
            sock.sendto(reply, peer)

    while True:
        for s in select.select(socks, [], [])[0]:
            data, peer = s.recvfrom(65535)
            threading.Thread(target=serve, args=(data, peer), daemon=True).start()


if __name__ == "__main__":
    main()
