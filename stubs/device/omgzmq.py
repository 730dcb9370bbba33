#!/usr/bin/env python3
"""Gateway stand-in (stubs/device): stands in for the gateway services of the box that
ZendaBex.Omg reaches over ZeroMQ (DoCmdZmq, DoCmd with CURVE keys), and for the box's power
control. It runs outside the chroot, like omgudp.py, whose Box runs the commands in the root.
Needs Debian's python3-zmq (libzmq with CURVE).

ZeroMQ command service (port 5555 on the box's address):
  A ROUTER socket, for the client's REQ socket. CURVE server with the box's key pair from
  /data/curvekeys/serverPublic and serverPrivate (Z85), as the box's omgcurvekeygen wrote them;
  only the client key in /data/curvekeys/clientPublic is let in (ZAP). A request is one frame, a
  command line; the answer is one frame, the command's standard output. Commands run in the box's
  shell as the admin user, as over SSH and UDP (stderr dropped; killed after 10 s). When the key
  files change (omgcurvekeygen again, or a file written back), the service binds anew with them.

At its start: omgcurvekeygen when the box has no keys yet, then the ISDN layer (omgisdn: the state
files /tmp/L2State-* and /tmp/BChannelState-* from /data/config.cfg).

Power control: the box's omgrestart, reboot and poweroff write their request into /run/omgpower
(see root/usr/lib/omg/power.sh); the service reads it and
  restart   drops off for a moment: closes the ZeroMQ socket, starts the ISDN layer again, waits
            a second, binds again, then removes /run/omgpower (omgrestart waits for that);
  reboot    removes /run/omgpower; the whole box drops off (./stop) and comes back 2 s later
            (./start with OMG_DEVICE_KEEP_ROOT=1: /data, /etc/omg and the homes stay, /tmp is
            emptied), with the same OMG_DEVICE_* settings;
  poweroff  the same, back after 4 s.

Usage: omgzmq.py --root DIR --address ADDR --user NAME [--pidfile FILE]
"""
import argparse
import os
import subprocess
import threading
import time

import zmq
from zmq.utils import z85

from omgudp import Box

HERE = os.path.dirname(os.path.abspath(__file__))
POLL_MS = 200
DOWN_SECONDS = {"reboot": 2, "poweroff": 4}


def read_text(path):
    try:
        with open(path, encoding="ascii", errors="replace") as f:
            return f.read().strip().strip("\0")
    except OSError:
        return None


class Service:
    def __init__(self, args):
        self.args = args
        self.box = Box(argparse.Namespace(root=args.root, address=args.address, ssh_port=22, user=args.user))
        self.keydir = os.path.join(args.root, "data/curvekeys")
        self.request = os.path.join(args.root, "run/omgpower")
        self.ctx = zmq.Context()
        self.router = None
        self.keys = None
        self.generation = 0

    def server_keys(self):
        keys = tuple(read_text(os.path.join(self.keydir, n)) for n in ("serverPublic", "serverPrivate"))
        return keys if all(k and len(k) == 40 for k in keys) else None

    def authenticate(self, ready):
        # ZAP handler: CURVE clients with the key of /data/curvekeys/clientPublic only
        zap = self.ctx.socket(zmq.REP)
        zap.bind("inproc://zeromq.zap.01")
        ready.set()
        while True:
            frames = zap.recv_multipart()
            version, request_id, mechanism = frames[0], frames[1], frames[5]
            allowed = read_text(os.path.join(self.keydir, "clientPublic"))
            ok = (mechanism == b"CURVE" and len(frames) > 6 and allowed is not None and
                  z85.encode(frames[6]).decode() == allowed)
            zap.send_multipart([version, request_id, b"200" if ok else b"400",
                                b"OK" if ok else b"unknown client key", b"", b""])

    def bind(self, keys):
        self.close()
        s = self.ctx.socket(zmq.ROUTER)
        s.curve_server = True
        s.curve_publickey = keys[0].encode()
        s.curve_secretkey = keys[1].encode()
        s.zap_domain = b"omg"
        s.linger = 0
        for i in range(50):  # the socket closed just before frees the port a moment later
            try:
                s.bind("tcp://%s:%d" % (self.args.address, 5555))
                break
            except zmq.ZMQError as e:
                if e.errno != zmq.EADDRINUSE or i == 49:
                    raise
                time.sleep(0.1)
        self.router = s
        self.keys = keys
        self.generation += 1

    def close(self):
        if self.router is not None:
            self.router.close(0)
            self.router = None
            self.keys = None

    def work(self, generation, envelope, command):
        try:
            out = self.box.run(command)[1]
        except Exception as e:  # an answer is always sent
            out = ("omgzmq: %s\n" % e).encode()
        push = self.ctx.socket(zmq.PUSH)
        push.connect("inproc://results")
        push.send_multipart([str(generation).encode()] + envelope + [out])
        push.close()

    def power(self):
        what = read_text(self.request)
        if what is None:
            return
        print("omgzmq: %s" % what, flush=True)
        if what in DOWN_SECONDS:
            os.remove(self.request)
            env = dict(os.environ, OMG_DEVICE_KEEP_ROOT="1")
            subprocess.Popen(["/bin/bash", "-c", 'sleep 0.5; "$0/stop"; sleep %d; "$0/start"' % DOWN_SECONDS[what], HERE],
                             env=env, stdin=subprocess.DEVNULL, start_new_session=True)
            return
        if what == "restart":
            self.close()
            self.box.run("/usr/sbin/omgisdn")
            time.sleep(1)
            keys = self.server_keys()
            if keys:
                self.bind(keys)
        os.remove(self.request)

    def serve(self):
        ready = threading.Event()
        threading.Thread(target=self.authenticate, args=(ready,), daemon=True).start()
        ready.wait()
        results = self.ctx.socket(zmq.PULL)
        results.bind("inproc://results")
        os.makedirs(os.path.dirname(self.request), exist_ok=True)
        os.chmod(os.path.dirname(self.request), 0o1777)
        if not self.server_keys():
            self.box.run("omgcurvekeygen")
        self.box.run("/usr/sbin/omgisdn")
        while True:
            keys = self.server_keys()
            if keys and keys != self.keys:
                self.bind(keys)
            poller = zmq.Poller()
            poller.register(results, zmq.POLLIN)
            if self.router is not None:
                poller.register(self.router, zmq.POLLIN)
            ready = dict(poller.poll(POLL_MS))
            if self.router is not None and self.router in ready:
                frames = self.router.recv_multipart()
                # the REQ envelope: the peer's identity, then an empty frame, then the command
                cut = frames.index(b"") + 1 if b"" in frames else 1
                threading.Thread(target=self.work, args=(self.generation, frames[:cut],
                                 frames[-1].decode("utf-8", errors="replace")), daemon=True).start()
            if results in ready:
                frames = results.recv_multipart()
                if self.router is not None and frames[0] == str(self.generation).encode():
                    self.router.send_multipart(frames[1:])
            self.power()


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--root", required=True)
    ap.add_argument("--address", required=True)
    ap.add_argument("--user", required=True)
    ap.add_argument("--pidfile")
    args = ap.parse_args()
    service = Service(args)
    if args.pidfile:
        with open(args.pidfile, "w") as f:
            f.write("%d\n" % os.getpid())
    service.serve()


if __name__ == "__main__":
    main()
