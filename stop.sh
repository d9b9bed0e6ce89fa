#!/usr/bin/env bash
# Ends the processes that start.sh started for the site (SITE, default example/), by their ids.
root=$(cd "$(dirname "$0")" && pwd)
pids=${SITE:-$root/example}/App_Data/pids
[ -f "$pids" ] && kill $(cat "$pids") 2>/dev/null
rm -f "$pids"
