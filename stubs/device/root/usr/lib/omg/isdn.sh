# Gateway stand-in (stubs/device): shared helpers of the ISDN commands (getchannels, getstates,
# checkl1, omgisdn; sourced, busybox sh). State:
#   /data/config.cfg        the interfaces: Box.DChannel[n] (IlidSlot, IlidIndex, IlidType, CfgValid)
#   /tmp/L2State-<D channel>          layer 2 state of an enabled interface's D channel
#   /tmp/BChannelState-<B channel>    state of a B channel: channel="..." --error="<state>"
# Channel names: ILID/D/TYPE/0 and ILID/Bn/TYPE/n (n = 1..30 on S2M, 1..2 on S0); in a state
# file's name the slashes are dashes, e.g. /tmp/L2State-1.a-D-S2M-0, /tmp/BChannelState-1.a-B3-S2M-3.

# interfaces: one line per interface of /data/config.cfg: ILID|TYPE|VALID|BCHANNELS
interfaces() {
	[ -r /data/config.cfg ] && busybox awk -f /usr/lib/omg/dchannels.awk /data/config.cfg
}

# l2file ILID TYPE: the layer 2 state file of the interface
l2file() {
	echo "/tmp/L2State-$1-D-$2-0"
}

# bstate FILE: the state of a B channel state file (the value of its error option)
bstate() {
	busybox sed -n 's/.*error="\([^"]*\)".*/\1/p' "$1" 2>/dev/null
}

# active STATE: true when a B channel in STATE has a call (as the cmdlets count them)
active() {
	case "$(echo "$1" | busybox tr A-Z a-z)" in
		''|stopped|*disconnect*|*end_of_*) return 1 ;;
	esac
}
