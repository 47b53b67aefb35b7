#!/usr/bin/env bash
# Certificates area (run as root by stubs/setup.sh after the test CA is made and the program is built; idempotent):
# - the local-server certificate files the program ships in <exe>/Certificate/ (CER1-3 and the *.dsk.erp.example pfx,
#   names and password from src/AppGlobalConfiguration.cs), made from the test CA;
# - that pfx's key recorded for the certutil/netsh stand-ins, as a certificate installed with its key (Mono's store
#   keeps no private keys);
# - the local-server host names of this machine's addresses in /etc/hosts;
# - test A1 certificates (.pfx, legacy format) and a SoftHSM2 token holding a test A3 key and certificate.
set -euo pipefail
stubs="$(cd "$(dirname "$0")/.." && pwd)"
repo="$(dirname "$stubs")"
generated="${STUBS_GENERATED:-$stubs/generated}"

missing=""
for p in softhsm2 opensc openssl; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

config() { sed -n "s/.*public string $1 = \"\(.*\)\";.*/\1/p" "$repo/src/AppGlobalConfiguration.cs"; }
cer1=$(config CERTIFICATE_LOCALSERVER_CER1); cer2=$(config CERTIFICATE_LOCALSERVER_CER2); cer3=$(config CERTIFICATE_LOCALSERVER_CER3)
pfx=$(config CERTIFICATE_LOCALSERVER_FILENAME); pfxpass=$(config CERTIFICATE_LOCALSERVER_PASSWORD)

# Local-server certificates: the test CA and two intermediate CAs, and the *.dsk.erp.example server certificate (signed
# by the test CA itself, so that a client trusting the CA accepts the leaf that Mono's HttpListener serves alone)
out="$generated/Certificate"
mkdir -p "$out"
cd "$out"
if [ ! -f "$pfx" ] || ! fills_pvk localserver.key; then
  openssl x509 -in "$generated/ca.crt" -outform DER -out "$cer1"
  printf 'basicConstraints=critical,CA:TRUE\nkeyUsage=critical,keyCertSign,cRLSign\n' > ca.ext
  for n in 2 3; do
    openssl req -newkey rsa:2048 -nodes -subj "/CN=CyraRel Test Intermediate CA $n" -keyout "ca$n.key" -out "ca$n.csr" 2>/dev/null
    openssl x509 -req -in "ca$n.csr" -CA "$generated/ca.crt" -CAkey "$generated/ca.key" -CAcreateserial -days 3650 \
      -extfile ca.ext -outform DER -out "$(eval echo \$cer$n)" 2>/dev/null
  done
  # fills_pvk (stubs/setup.sh): Mono's HttpListener serves this key through the netsh stand-in
  until openssl req -newkey rsa:2048 -nodes -subj "/CN=*.dsk.erp.example" -keyout localserver.key -out localserver.csr \
    2>/dev/null && fills_pvk localserver.key; do :; done
  printf 'subjectAltName=DNS:*.dsk.erp.example\nextendedKeyUsage=serverAuth\n' > localserver.ext
  openssl x509 -req -in localserver.csr -CA "$generated/ca.crt" -CAkey "$generated/ca.key" -CAcreateserial -days 3650 \
    -extfile localserver.ext -out localserver.crt 2>/dev/null
  openssl pkcs12 -export -legacy -in localserver.crt -inkey localserver.key -certfile "$generated/ca.crt" \
    -passout "pass:$pfxpass" -out "$pfx"
  rm -f ./*.csr ./*.ext
fi
# Windows store names are case-insensitive: X509Store() opens "MY", StoreName.My opens "My". Under MONO_IOMAP=all two
# such folders split one store (Add writes into one, Certificates reads the other), so "MY" is made a link to "My".
for certs in /usr/share/.mono/certs "${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certs"; do
  mkdir -p "$certs/My"
  if [ -d "$certs/MY" ] && [ ! -L "$certs/MY" ]; then
    find "$certs/MY" -maxdepth 1 -type f -exec mv -n {} "$certs/My/" \;
    rm -rf "$certs/MY"
  fi
  ln -sfn My "$certs/MY"
done
# Mono's LocalMachine\My store: no other checkout's local-server certificate may answer to the same subject (the
# wizard binds the one it finds there by subject)
for f in /usr/share/.mono/certs/My/*.cer; do
  [ -f "$f" ] || continue
  case "$(openssl x509 -inform DER -in "$f" -noout -subject 2>/dev/null)" in *"*.dsk.erp.example"*)
    cmp -s <(openssl x509 -inform DER -in "$f" -outform DER) <(openssl x509 -in localserver.crt -outform DER) || rm -f "$f";;
  esac
done
for bin in "$repo"/src/bin/*/net48; do
  [ -d "$bin" ] && mkdir -p "$bin/Certificate" && cp "$cer1" "$cer2" "$cer3" "$pfx" "$bin/Certificate/"
done

# The key of the local-server certificate, as the certutil stand-in records an imported pfx
records="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certutil"
thumb=$(openssl x509 -in localserver.crt -noout -fingerprint -sha1 | cut -d= -f2 | tr -d ':')
mkdir -p "$records"
openssl x509 -in localserver.crt -outform DER -out "$records/$thumb.cer"
openssl rsa -in localserver.key -outform PVK -pvk-none -out "$records/$thumb.pvk" 2>/dev/null

# local-<ip>.dsk.erp.example for every IPv4 address of this machine, all served on this machine (names are only added)
for ip in 127.0.0.1 $(ip -4 -o addr show 2>/dev/null | awk '{print $4}' | cut -d/ -f1); do
  name="local-${ip//./-}.dsk.erp.example"
  grep -q " $name " /etc/hosts || echo "127.0.0.1 $name # cyrarel-localserver" >> /etc/hosts
done

# Test A1 certificates: a company (CNPJ only in the subject alternative name, as e-CNPJ certificates carry it) and a
# person (CPF, no CNPJ); password "senha123"
test="$generated/certificates-test"
mkdir -p "$test"
cd "$test"
make_a1() { # name subject san
  [ -f "$1.pfx" ] && return
  printf '[req]\ndistinguished_name=dn\n[dn]\n[ext]\nsubjectAltName=%s\nkeyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment\nextendedKeyUsage=clientAuth,emailProtection\n' "$3" > "$1.cnf"
  openssl req -new -newkey rsa:2048 -nodes -subj "$2" -keyout "$1.key" -out "$1.csr" -config "$1.cnf" 2>/dev/null
  openssl x509 -req -in "$1.csr" -CA "$generated/ca.crt" -CAkey "$generated/ca.key" -CAcreateserial -days 3650 \
    -extfile "$1.cnf" -extensions ext -out "$1.crt" 2>/dev/null
  openssl pkcs12 -export -legacy -in "$1.crt" -inkey "$1.key" -passout pass:senha123 -out "$1.pfx"
  rm -f "$1.csr" "$1.cnf"
}
make_a1 a1-pj "/C=BR/O=ICP-Brasil/OU=Certificado PJ A1/CN=EMPRESA TESTE LTDA:11222333000181" \
  "otherName:2.16.76.1.3.3;OCT:11222333000181"
make_a1 a1-pf "/C=BR/O=ICP-Brasil/OU=Certificado PF A1/CN=JOAO DA SILVA:12345678909" \
  "otherName:2.16.76.1.3.1;OCT:01011980123456789090000000000000000000000000"
# The same company certificate in OpenSSL 3's default (AES) format, which Mono cannot read
[ -f a1-pj-aes.pfx ] || openssl pkcs12 -export -in a1-pj.crt -inkey a1-pj.key -passout pass:senha123 -out a1-pj-aes.pfx

# SoftHSM2 token "CyraRel A3" (user PIN 1234) with a company key and certificate (id 01, label a3)
module=/usr/lib/softhsm/libsofthsm2.so
if ! softhsm2-util --show-slots 2>/dev/null | grep -q "Label:.*CyraRel A3"; then
  softhsm2-util --init-token --free --label "CyraRel A3" --pin 1234 --so-pin 12345678 >/dev/null
  make_a1 a3 "/C=BR/O=ICP-Brasil/OU=Certificado PJ A3/CN=EMPRESA A3 TESTE LTDA:11222333000181" \
    "otherName:2.16.76.1.3.3;OCT:11222333000181"
  openssl pkcs8 -topk8 -nocrypt -in a3.key -out a3.p8
  softhsm2-util --import a3.p8 --token "CyraRel A3" --label a3 --id 01 --pin 1234 >/dev/null
  openssl x509 -in a3.crt -outform DER -out a3.der
  pkcs11-tool --module "$module" --token-label "CyraRel A3" --login --pin 1234 --write-object a3.der --type cert \
    --id 01 --label a3 >/dev/null
  rm -f a3.p8
fi
echo "setup.d/cert: done"
