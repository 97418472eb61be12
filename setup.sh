#!/bin/sh
# Installs Mono and CUPS, starts cupsd and adds the printer queues that the tests and examples use.
set -e
if ! command -v mono >/dev/null || ! command -v cupsd >/dev/null || ! command -v lpadmin >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel cups-daemon cups-client
fi
lpstat -r | grep -qx 'scheduler is running' || cupsd  # a cupsd process is not enough: the scheduler must answer
mkdir -p "${XDG_CONFIG_HOME:-$HOME/.config}"  # ApplicationData under Mono, where the Crystal driver keeps SAP test reports
for queue in LabelPrinter None; do
    tries=0
    until lpadmin -p "$queue" -E -v file:///dev/null 2>/dev/null; do
        tries=$((tries + 1)); [ $tries -lt 20 ] || { lpadmin -p "$queue" -E -v file:///dev/null; exit 1; }; sleep 0.5
    done
done
