#!/bin/bash
# Stand-in network: runs a command inside a private network namespace that holds only
# loopback, with the multicast route the broadcast listener needs (224.0.0.0/4 on lo), so
# that no packet of the listener, the stand-in controller or the program leaves this machine.
NS=lec$$
ip netns add $NS || exit 1
trap 'ip netns del $NS' EXIT
ip netns exec $NS ip link set lo up
ip netns exec $NS ip route add 224.0.0.0/4 dev lo src 127.0.0.1
ip netns exec $NS "$@"
