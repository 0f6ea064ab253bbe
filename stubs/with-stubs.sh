#!/usr/bin/env bash
# Runs a command with the stand-in servers (stubs/Program.cs) answering for the exchange service
# and the update server on this machine, then stops them and exits with the command's status.
#   bash stubs/with-stubs.sh dotnet test
# The command sees UPDATE_FOLDER (one sub-folder per application) and UPDATE_KEY, the update
# server's folder and key.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
names=(fileexchange.example updates.example)

# A certificate for both names, made once and kept out of git, trusted system-wide and for Mono.
mkdir -p "$here/certs"
if [ ! -f "$here/certs/stub.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=${names[0]}" \
    -addext "subjectAltName=DNS:${names[0]},DNS:${names[1]}" \
    -keyout "$here/certs/stub.key" -out "$here/certs/stub.crt" 2>/dev/null
fi
if ! cmp -s "$here/certs/stub.crt" /usr/local/share/ca-certificates/fileexchange-stub.crt; then
  cp "$here/certs/stub.crt" /usr/local/share/ca-certificates/fileexchange-stub.crt
  update-ca-certificates >/dev/null 2>&1
  cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
fi
grep -q "127.0.0.1 ${names[*]}" /etc/hosts || echo "127.0.0.1 ${names[*]}" >> /etc/hosts

export UPDATE_FOLDER UPDATE_KEY
UPDATE_FOLDER=$(mktemp -d)
UPDATE_KEY=stub-update-key

dotnet build "$here/Stubs.csproj" -nologo -v q -o "$here/bin/out"
dotnet "$here/bin/out/Stubs.dll" --cert "$here/certs/stub.crt" --key "$here/certs/stub.key" \
  --data "$here/exchange-data.tsv" --updates "$UPDATE_FOLDER" --updatekey "$UPDATE_KEY" &
stub=$!
trap 'kill $stub 2>/dev/null || true; wait $stub 2>/dev/null || true; rm -rf "$UPDATE_FOLDER"' EXIT

tries=0
until curl -sf "https://${names[1]}/UpdateService/?app=&auth=" >/dev/null; do
  tries=$((tries + 1))
  if [ $tries -gt 150 ] || ! kill -0 $stub 2>/dev/null; then
    echo "with-stubs: the stand-in did not answer" >&2
    exit 1
  fi
  sleep 0.2
done

status=0
"$@" || status=$?
exit $status
