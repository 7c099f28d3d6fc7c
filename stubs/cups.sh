#!/bin/sh
# Stand-in for the Windows print system's printer list: CUPS (Debian's cups) with two raw queues,
# Office (the default) and Labels+2, whose name URL encoding changes. Run as root; running it
# again does no harm. A raw queue on file:/dev/null prints nothing: CUPS only lists the printers.
set -e
pgrep -x cupsd >/dev/null || cupsd
until lpstat -r 2>/dev/null | grep -q "scheduler is running"; do sleep 0.2; done
lpadmin -p Office -E -v file:/dev/null -m raw 2>/dev/null
lpadmin -p 'Labels+2' -E -v file:/dev/null -m raw 2>/dev/null
lpadmin -d Office
