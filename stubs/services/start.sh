#!/usr/bin/env bash
# Starts the plain stand-ins of the two web services the scripts call (Services.cs): the
# pairing-code service https://www.autogen-service.example/AutoGen_20210908/ and the CSV upload
# service https://upload.example/records/CSVTest/MultiDataRecieve2.php. Needs root. It
#   - makes a test CA and a certificate for both host names (subjectAltName) in the state folder,
#     once, and has Mono trust the CA: cert-sync of Debian's bundle plus the CA into Mono's
#     machine store (cert-sync replaces the store with the list it gets, so the bundle goes too;
#     `certmgr` writes only the legacy store, which Mono's default TLS (btls) does not read);
#   - maps both host names to 127.0.0.1 in /etc/hosts;
#   - starts Services.exe (plain HTTP on 127.0.0.1:SERVICES_PORT) and socat (TLS on
#     127.0.0.1:443, forwarded to it) in the background.
# Running it again leaves what runs alone (it restarts the services for another upload folder).
# Usage: stubs/services/start.sh [UPLOAD_DIR]   uploads go there (default: $SERVICES_DIR/uploads)
#        stubs/services/start.sh stop           ends both
# Settings: SERVICES_DIR (state: keys, certificates, pids, services.log, socat.log; default
# /tmp/eyemot-services), SERVICES_PORT (default 18080), UPLOAD_DIR (as the argument).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${SERVICES_DIR:-/tmp/eyemot-services}
port=${SERVICES_PORT:-18080}
hosts="www.autogen-service.example upload.example"
mkdir -p "$state"

# Ends the process in a pid file if it is still the one started (its command line names $2).
end() {
  local pid; pid=$(cat "$state/$1.pid" 2>/dev/null) || return 0
  if grep -qa "$2" "/proc/$pid/cmdline" 2>/dev/null; then
    kill "$pid"; while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
  fi
  rm -f "$state/$1.pid"
}
running() { local pid; pid=$(cat "$state/$1.pid" 2>/dev/null) && grep -qa "$2" "/proc/$pid/cmdline" 2>/dev/null; }
# Waits (up to 10 s) until a command succeeds.
await() { for _ in $(seq 100); do "$@" >/dev/null 2>&1 </dev/null && return 0; sleep 0.1; done; echo "no answer: $*" >&2; return 1; }

if [ "${1:-}" = stop ]; then end socat socat; end services Services.exe; echo "services stopped"; exit 0; fi
upload=$(mkdir -p "${1:-${UPLOAD_DIR:-$state/uploads}}" && cd "${1:-${UPLOAD_DIR:-$state/uploads}}" && pwd)

# Test CA and certificate (private keys stay in the state folder); the CA's name differs each
# time, as Mono's btls store files CAs by a hash of the name.
if [ ! -s "$state/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=EyeMoT services test CA $(date +%Y%m%d%H%M%S)" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout "$state/ca.key" -out "$state/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=www.autogen-service.example" \
    -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
  printf '%s\n' "subjectAltName=DNS:${hosts// /,DNS:}" "basicConstraints=CA:FALSE" \
    "keyUsage=critical,digitalSignature,keyEncipherment" "extendedKeyUsage=serverAuth" > "$state/server.ext"
  openssl x509 -req -days 825 -in "$state/server.csr" -CA "$state/ca.crt" -CAkey "$state/ca.key" \
    -CAcreateserial -extfile "$state/server.ext" -out "$state/server.crt" 2>/dev/null
  chmod 600 "$state"/*.key
fi
cat /etc/ssl/certs/ca-certificates.crt "$state/ca.crt" > "$state/mono-trust.crt" 2>/dev/null || cp "$state/ca.crt" "$state/mono-trust.crt"
# Twice: cert-sync drops a CA it no longer gets (one of an earlier state folder) only on the
# run after the one that added the new CA.
for _ in 1 2; do cert-sync --quiet "$state/mono-trust.crt" >/dev/null; done

for h in $hosts; do
  getent hosts "$h" | grep -q '^127\.0\.0\.1 ' || echo "127.0.0.1 $h" >> /etc/hosts
done

if running services Services.exe && [ "$(cat "$state/upload-dir" 2>/dev/null)" != "$upload" ]; then end services Services.exe; fi
if ! running services Services.exe; then
  exe=$here/bin/Debug/Services.exe
  if [ ! -f "$exe" ] || [ "$here/Services.cs" -nt "$exe" ]; then dotnet build "$here/Services.csproj" -v q -nologo >/dev/null; fi
  echo "$upload" > "$state/upload-dir"
  setsid mono "$exe" "$port" "$upload" "$state/services.log" </dev/null >>"$state/services.log" 2>&1 &
  echo $! > "$state/services.pid"
  await bash -c "exec 3<>/dev/tcp/127.0.0.1/$port"
fi
if ! running socat socat; then
  setsid socat "OPENSSL-LISTEN:443,bind=127.0.0.1,reuseaddr,fork,cert=$state/server.crt,key=$state/server.key,verify=0" \
    "TCP:127.0.0.1:$port" </dev/null >>"$state/socat.log" 2>&1 &
  echo $! > "$state/socat.pid"
  await openssl s_client -connect 127.0.0.1:443 -servername upload.example -CAfile "$state/ca.crt" -verify_return_error
fi
echo "services on https://www.autogen-service.example and https://upload.example (uploads: $upload, log: $state/services.log)"
