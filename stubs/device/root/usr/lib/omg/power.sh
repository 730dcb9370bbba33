# Gateway stand-in (stubs/device): the box's power requests (sourced by omgrestart, reboot and
# poweroff). The stand-in's gateway services (omgzmq.py, outside the root) read /run/omgpower,
# remove it and act: restart (the gateway services drop off for a moment and come back), reboot,
# poweroff (the whole box drops off and comes back).

# power_request WHAT: hands WHAT to the gateway services
power_request() {
	echo "$1" > /run/omgpower.new && mv -f /run/omgpower.new /run/omgpower
}

# power_done SECONDS: true when the request was taken within SECONDS
power_done() {
	n=$(($1 * 10))
	while [ -e /run/omgpower ] && [ "$n" -gt 0 ]; do
		sleep 0.1
		n=$((n - 1))
	done
	[ ! -e /run/omgpower ]
}
