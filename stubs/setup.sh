#!/usr/bin/env bash
# Prepares this machine to build, run and test the program with its stand-ins (run as root; idempotent):
# Debian packages, a test CA and server certificate, the CA trusted by Mono and the system, host names mapped to this
# machine, the main service's certificate bound for Mono's HttpListener, the Windows facts the program reads from the
# registry, the build with the Windows tool stand-ins beside the program, each area's stubs/setup.d/*.sh, and the StandIn.
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
repo="$(dirname "$stubs")"
export STUBS_GENERATED="$stubs/generated"
mkdir -p "$STUBS_GENERATED"
cd "$STUBS_GENERATED"

packages="mono-complete xvfb xdotool libsqlcipher0 openssl ca-certificates"
missing=""
for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

# Test CA and one server certificate for every host name the program and its stand-ins use
if [ ! -f ca.crt ]; then
  # a name of its own for each checkout, so that the CAs of several checkouts on one machine are all trusted
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=CyraRel Test CA $(date +%s%N)" -keyout ca.key -out ca.crt 2>/dev/null
fi
# Mono's HttpListener reads its key from a .pvk, whose fields have fixed lengths, and hands on their zero padding, which
# its TLS provider refuses: a key for it is made again until d is as long as the modulus and p, q, dp, dq, qinv half
fills_pvk() {
  openssl rsa -in "$1" -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER | awk -F: '/INTEGER/ {
    n++; len[n] = length($NF) / 2 } END { h = len[2] / 2
    exit !(n == 9 && len[4] == len[2] && len[5] == h && len[6] == h && len[7] == h && len[8] == h && len[9] == h) }'
}
export -f fills_pvk
if [ ! -f server.crt ] || ! fills_pvk server.key; then
  until openssl req -newkey rsa:2048 -nodes -subj "/CN=*.erp.example" -keyout server.key -out server.csr 2>/dev/null &&
    fills_pvk server.key; do :; done
  printf 'subjectAltName=DNS:*.erp.example,DNS:*.dsk.erp.example,DNS:*.sefaz.erp.example,DNS:*.dev.erp.example,DNS:desktop.retaildesk.example,DNS:localhost\nextendedKeyUsage=serverAuth,clientAuth\n' > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile server.ext -out server.crt 2>/dev/null
  openssl pkcs12 -export -legacy -in server.crt -inkey server.key -certfile ca.crt -passout pass: -out server.pfx
  openssl x509 -in server.crt -outform DER -out server.cer
  openssl rsa -in server.key -outform PVK -pvk-none -out server.pvk 2>/dev/null
fi
cp ca.crt /usr/local/share/ca-certificates/cyrarel-test-ca.crt
update-ca-certificates >/dev/null 2>&1
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1 || true
# Mono's TLS reads its trusted roots as <subject hash>.0 files; make sure this checkout's CA is one of them
mkdir -p /usr/share/.mono/new-certs/Trust
cp ca.crt "/usr/share/.mono/new-certs/Trust/$(openssl x509 -hash -noout -in ca.crt).0"
# Mono 6.8 builds that folder's path lazily without a lock: when two threads of a process make their first TLS
# connection at once, the process may keep /usr/share/.mono/Trust instead and trust nothing; that path leads there too
ln -sfn new-certs/Trust /usr/share/.mono/Trust

# Host names of the program's services and of the outside servers (all on this machine)
hosts="desktop.dsk.erp.example api.erp.example api.dev.erp.example invoiceissuer.erp.example desktop.retaildesk.example"
grep -q "cyrarel-stand-ins" /etc/hosts || echo "127.0.0.1 $hosts # cyrarel-stand-ins" >> /etc/hosts

# The main service's certificate on its ports, for Mono's HttpListener (on Windows the installer binds it); a program
# left running from another checkout would hold those ports with a certificate no longer trusted, so it is ended
pkill -f "mono TelleRa.exe" && sleep 1 || true
for port in 9002 10323 11428; do
  httpcfg -del -port $port >/dev/null 2>&1 || true
  httpcfg -add -port $port -pvk server.pvk -cert server.cer >/dev/null
done

# Windows facts the program reads from the registry: .NET Framework 4.8 (Mono provides it) and the Run key
reg=/etc/mono/registry/LocalMachine/software
mkdir -p "$reg/microsoft/net framework setup/ndp/v4/full" "$reg/wow6432node/microsoft/windows/currentversion/run"
printf '<values>\n<value name="Release"\ntype="int">528040</value>\n</values>\n' > "$reg/microsoft/net framework setup/ndp/v4/full/values.xml"

# Build the program, its tests and the Windows tool stand-ins; the tools go beside the program
cd "$repo"
dotnet build CyraRel.sln -v q -nologo >/dev/null
bin="$repo/src/bin/Debug/net48"
for tool in "$stubs"/*/; do
  name=$(basename "$tool")
  case "$name" in netsh|certutil)
    dotnet build "$tool" -v q -nologo >/dev/null
    install -m 755 "$tool"/bin/Debug/net48/$name.exe "$bin/$name.exe";;
  esac
done

for script in "$stubs"/setup.d/*.sh; do [ -f "$script" ] && bash "$script"; done

# The StandIn (every outside HTTP server), started anew with this checkout's certificate
dotnet build "$stubs/StandIn" -v q -nologo >/dev/null
pkill -f "StandIn/bin/Debug/net10.0/StandIn.dll" && sleep 1 || true
mkdir -p "$STUBS_GENERATED/standin"
STANDIN_DATA="$STUBS_GENERATED/standin" \
ASPNETCORE_Kestrel__Certificates__Default__Path="$STUBS_GENERATED/server.pfx" \
ASPNETCORE_Kestrel__Certificates__Default__Password="" \
nohup dotnet "$stubs/StandIn/bin/Debug/net10.0/StandIn.dll" --urls "https://127.0.0.1:443;http://127.0.0.1:62554" \
  > "$STUBS_GENERATED/standin.log" 2>&1 &
for i in $(seq 1 30); do curl -s -o /dev/null https://api.erp.example/ && break; sleep 1; done
echo "setup: done"
