# Gateway stand-in (stubs/device): shared helpers of the stand-in's commands (sourced, busybox sh).
# All answers come from the stand-in's state files:
#   /etc/omg/eeprom       EEPROM store, NAME=VALUE lines (omgenvironment)
#   /etc/omg/environment  shell environment of the box, NAME=VALUE lines (exported by /etc/profile)
#   /etc/omg/hardware     host board and processor, NAME=VALUE lines
#   /etc/omg/i2c          I2C devices: bus address chip description...
#   /etc/omg/packages     firmware packages: name version summary...
#   /etc/omg/netif        running interfaces (written at start): name state mtu type mac address/len
#   /etc/mtab             mounts: device mountpoint fstype options
#   /etc/os-release       operating system, /usr/version: user file system version
#   /data/*.lic           licence files (licinfo)

EEPROM=/etc/omg/eeprom

# kv_get FILE NAME: value of the first NAME=VALUE line in FILE (nothing when missing)
kv_get() {
	[ -r "$1" ] || return 1
	busybox awk -v k="$2" 'index($0, k "=") == 1 { print substr($0, length(k) + 2); f = 1; exit } END { exit !f }' "$1"
}

# os_get NAME: value of NAME in /etc/os-release without quotes
os_get() {
	kv_get /etc/os-release "$1" | busybox sed 's/^"\(.*\)"$/\1/'
}

# row PATH VALUE: one row for render.awk
row() {
	printf '%s\t%s\n' "$1" "$2"
}

# info_args ARGS...: sets FMT (xml, json, dot, lua; default dot) and FILTER (first other argument)
info_args() {
	FMT=dot; FILTER=
	for a in "$@"; do
		case "$a" in
			--xml) FMT=xml ;;
			--json) FMT=json ;;
			--dot) FMT=dot ;;
			--lua) FMT=lua ;;
			--all) ;;
			-h|--help) echo "usage: ${0##*/} [--xml|--json|--dot|--lua] [lua-pattern]"; exit 0 ;;
			-*) echo "${0##*/}: unknown option $a" >&2; exit 2 ;;
			*) FILTER="$a" ;;
		esac
	done
}

# render ROOT: prints the rows read on stdin in $FMT, filtered by $FILTER
render() {
	busybox awk -v root="$1" -v fmt="$FMT" -v filter="$FILTER" -f /usr/lib/omg/render.awk
}

hw_rows() {
	f=/etc/omg/hardware
	row "$1host/uuid" "$(kv_get $f UUID)"
	row "$1host/vendor" "$(kv_get $f VENDOR)"
	row "$1host/product" "$(kv_get $f PRODUCT)"
	row "$1host/processor/family" "$(kv_get $f CPU_FAMILY)"
	row "$1host/processor/manufacturer" "$(kv_get $f CPU_MANUFACTURER)"
	row "$1host/processor/version" "$(kv_get $f CPU_VERSION)"
	row "$1host/processor/frequency" "$(kv_get $f CPU_FREQUENCY)"
}

os_rows() {
	row "$1name" "$(os_get NAME)"
	row "$1version" "$(os_get VERSION_ID)"
	row "$1versionName" "$(os_get VERSION_CODENAME)"
}

product_rows() {
	lic=$(licinfo -t string -n LicenseName 2>/dev/null) || lic=unlicensed
	row "$1LicenseName" "$lic"
	row "$1PartNo" "$(kv_get $EEPROM PRODUCT_PARTNO)"
	row "$1ProductCode" "$(kv_get $EEPROM PRODUCT_CODE)"
	row "$1Prefix" "$(kv_get $EEPROM PRODUCT_PREFIX)"
	row "$1Product" "$(kv_get $EEPROM PRODUCT_NAME)"
	row "$1SerialNumber" "$(kv_get $EEPROM SERIAL_NUMBER)"
}

# package_rows PREFIX: zenrilia-userfs from /usr/version, the others from /etc/omg/packages
package_rows() {
	busybox awk -v p="$1" -v userfs="$(busybox cat /usr/version 2>/dev/null)" '
		function out(n, v, s) { printf "%s%s/version\t%s\n%s%s/summary\t%s\n", p, n, v, p, n, s }
		/^[ \t]*(#|$)/ { next }
		{ s = $0; sub(/^[^ \t]+[ \t]+[^ \t]+[ \t]*/, "", s); out($1, $2, s) }
		END { out("zenrilia-userfs", userfs, "User file system") }' /etc/omg/packages
}

# ip_rows PREFIX: one element per interface of /etc/omg/netif
ip_rows() {
	busybox awk -v p="$1" '
		function r(k, v) { printf "%s%s/%s\t%s\n", p, name, k, v }
		/^[ \t]*(#|$)/ { next }
		{
			name = $1
			r("state", $2); r("available", ($2 == "up") ? "true" : "false"); r("mtu", $3)
			r("link/macAddress", $5); r("link/type", $4)
			split($6, a, "/"); len = a[2] + 0; split(a[1], o, ".")
			ip = 0; for (i = 1; i <= 4; i++) ip = ip * 256 + o[i]
			size = 1; for (i = 0; i < 32 - len; i++) size *= 2
			net = ip - ip % size; bc = net + size - 1
			r("inet/id0/isIpV4", "true"); r("inet/id0/address", a[1])
			r("inet/id0/mask", len); r("inet/id0/masklength", len)
			r("inet/id0/ipv4mask", dotted(4294967296 - size)); r("inet/id0/broadcast", dotted(bc))
			r("inet/id0/scope", ($4 == "loopback") ? "host" : "global")
			r("inet6/id0/isIpV4", "false")
			if ($4 == "loopback") { r("inet6/id0/address", "::1"); r("inet6/id0/mask", 128); r("inet6/id0/masklength", 128); r("inet6/id0/scope", "host") }
			else { r("inet6/id0/address", eui64($5)); r("inet6/id0/mask", 64); r("inet6/id0/masklength", 64); r("inet6/id0/scope", "link") }
		}
		function dotted(n,   s, i, b) { s = ""; for (i = 0; i < 4; i++) { b = n % 256; n = (n - b) / 256; s = (i ? b "." s : b "") } return s }
		function hexv(h,   i, v) { v = 0; h = tolower(h); for (i = 1; i <= length(h); i++) v = v * 16 + index("0123456789abcdef", substr(h, i, 1)) - 1; return v }
		function eui64(mac,   m, b, s) {
			split(mac, m, ":"); b = hexv(m[1]); b = (int(b / 2) % 2) ? b - 2 : b + 2
			s = sprintf("fe80::%x:%x:%x:%x", b * 256 + hexv(m[2]), hexv(m[3]) * 256 + 255, 65024 + hexv(m[4]), hexv(m[5]) * 256 + hexv(m[6])); sub(/^fe80::0:/, "fe80::", s); return s
		}' /etc/omg/netif
}

# fs_rows PREFIX: one element id<N> per mount of /etc/mtab, sizes in kB from statfs
fs_rows() {
	busybox awk '!/^[ \t]*(#|$)/ { print $1, $2 }' /etc/mtab | {
		i=0
		while read -r dev mnt; do
			st=$(busybox stat -f -c '%S %b %f %a' "$mnt" 2>/dev/null) || continue
			echo "$st" | busybox awk -v p="$1id$i/" -v dev="$dev" -v mnt="$mnt" '{
				size = int($1 * $2 / 1024); used = int($1 * ($2 - $3) / 1024); avail = int($1 * $4 / 1024)
				pct = (used + avail > 0) ? int((used * 100 + used + avail - 1) / (used + avail)) : 0
				printf "%sfilessystem\t%s\n%smountpoint\t%s\n", p, dev, p, mnt
				printf "%ssize\t%d\n%sused\t%d\n%savailable\t%d\n%spercentused\t%d%%\n", p, size, p, used, p, avail, p, pct
			}'
			i=$((i + 1))
		done
	}
}
