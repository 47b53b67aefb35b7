#!/bin/bash
# sign area, idempotent, run as root by stubs/setup.sh after the test CA exists.
# - Test A1 certificates for the SignAnd* jobs: sign-a1.pfx, issued by the test CA (the SEFAZ stand-in trusts it),
#   and sign-untrusted.pfx, self-signed (the SEFAZ stand-in refuses its signatures). Password: 1234. PKCS#12
#   with -legacy, as Mono cannot read OpenSSL 3's default.
set -e

G="${STUBS_GENERATED:-$(cd "$(dirname "$0")/.." && pwd)/generated}"
mkdir -p "$G"
if [ ! -f "$G/sign-a1.pfx" ]; then
  openssl req -newkey rsa:2048 -nodes -keyout "$G/sign-a1.key" -out "$G/sign-a1.csr" \
    -subj "/C=BR/O=ICP-Brasil/OU=Certificado PJ A1/CN=EMPRESA TESTE LTDA:11222333000181" 2>/dev/null
  openssl x509 -req -in "$G/sign-a1.csr" -CA "$G/ca.crt" -CAkey "$G/ca.key" -CAcreateserial -days 3650 \
    -out "$G/sign-a1.crt" 2>/dev/null
  openssl pkcs12 -export -legacy -in "$G/sign-a1.crt" -inkey "$G/sign-a1.key" -out "$G/sign-a1.pfx" -passout pass:1234
fi
if [ ! -f "$G/sign-untrusted.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout "$G/sign-untrusted.key" -out "$G/sign-untrusted.crt" \
    -subj "/C=BR/CN=EMPRESA SEM CADEIA A1:11222333000181" 2>/dev/null
  openssl pkcs12 -export -legacy -in "$G/sign-untrusted.crt" -inkey "$G/sign-untrusted.key" -out "$G/sign-untrusted.pfx" -passout pass:1234
fi
chmod 644 "$G"/sign-*.pfx
