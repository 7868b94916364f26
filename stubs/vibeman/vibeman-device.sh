#!/usr/bin/env bash
# The device side of the vibeman stand-in (vibeman.sh): its standard input and output are the
# serial line.
set -u
if [ "$VIBEMAN_MODE" = beta1 ]; then
  while sleep 0.1; do printf '512,498,505,510,499,501\r\n' 2>/dev/null || break; done &
fi
while IFS= read -r line; do
  line=${line%$'\r'}
  echo "$(date '+%F %T.%3N') $line" >> "$VIBEMAN_LOG"
  if [ "$line" = areyouvibeman ] && [ "$VIBEMAN_MODE" = beta2 ]; then printf 'iamvibeman2-%s\n' "$VIBEMAN_VERSION"; fi
done
