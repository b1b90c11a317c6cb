#!/usr/bin/env bash
# Builds the solution and runs every test: Firebird (tools/firebird.sh) on 127.0.0.1, the serial
# tests over socat pty pairs, and the discovery tests inside two network namespaces of their own
# joined by a veth pair (the ETH-130 stand-in in one, the tests in the other), so that no
# broadcast leaves the machine.
set -euo pipefail
cd "$(dirname "$0")/.."
bash tools/firebird.sh /var/lib/firebird/3.0/data/calsato.fdb >/dev/null
dotnet build CalsaTo.slnx

pc=calsato-pc dev=calsato-eth130
cleanup() {
  [ -n "${standin:-}" ] && kill "$standin" 2>/dev/null || true
  [ -n "${relays:-}" ] && kill $relays 2>/dev/null || true
  ip netns del "$pc" 2>/dev/null || true
  ip netns del "$dev" 2>/dev/null || true
}
trap cleanup EXIT
cleanup
ip netns add "$pc"
ip netns add "$dev"
ip link add calsato-veth0 netns "$pc" type veth peer name calsato-veth1 netns "$dev"
ip -n "$pc" addr add 10.213.0.1/24 brd + dev calsato-veth0
ip -n "$dev" addr add 10.213.0.2/24 brd + dev calsato-veth1
for ns in "$pc" "$dev"; do
  ip -n "$ns" link set lo up
done
ip -n "$pc" link set calsato-veth0 up
ip -n "$dev" link set calsato-veth1 up
ip -n "$pc" route add default dev calsato-veth0
ip netns exec "$dev" dotnet stubs/Eth130StandIn/bin/Debug/net10.0/Eth130StandIn.dll --address 10.213.0.2 \
  --bind 0.0.0.0 --broadcast-port 6000 --message 'DeviceDiscoveryRaldezo[ETH-130]' --channels 4001,4002 --addresses 1,2 &
standin=$!
# The tests in the namespace reach Firebird on their own 127.0.0.1:3050 through a unix socket.
socat UNIX-LISTEN:/tmp/calsato-fb.sock,fork,unlink-early TCP:127.0.0.1:3050 &
relays=$!
ip netns exec "$pc" socat TCP-LISTEN:3050,bind=127.0.0.1,fork,reuseaddr UNIX-CONNECT:/tmp/calsato-fb.sock &
relays="$relays $!"
sleep 2
# One discovery, one config-port ping and one controller ping first, so that the stand-in's first
# answers come within the crawlers' 0.1 s windows.
for probe in "6000 DeviceDiscoveryRaldezo[ETH-130]" "7001 \x01\x00" "4001 \x02010A01010100\x03"; do
  printf "${probe#* }" | ip netns exec "$pc" socat -T1 - "UDP:10.213.0.2:${probe%% *}" >/dev/null || true
done

dotnet test CalsaTo.slnx --no-build --filter 'Category!=Discovery'
ip netns exec "$pc" env CALSATO_NETNS_ETH130=10.213.0.2 dotnet test CalsaTo.slnx --no-build --filter 'Category=Discovery'
