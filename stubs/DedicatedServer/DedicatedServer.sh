#!/bin/sh
# Stand-in for the game's dedicated server, which this machine lacks: it prints the arguments
# that it got, one a line, and runs until it is killed.
printf '%s\n' "$@"
while :; do sleep 1; done
