#!/bin/bash
# sign area (issue 9), idempotent, run as root by stubs/setup.sh after the test CA exists.
# - The tax authority's web services (stubs/StandIn/Sefaz.cs) answer under nfe.sefaz.erp.example, the host the
#   invoice-issuer stand-in names in `provider` (SEFAZ_URL, default https://nfe.sefaz.erp.example).
# - Test A1 certificates for the SignAnd* jobs: sign-a1.pfx, issued by the test CA (the SEFAZ stand-in trusts it),
#   and sign-untrusted.pfx, self-signed (the SEFAZ stand-in refuses its signatures). Password: 1234. PKCS#12
#   with -legacy, as Mono cannot read OpenSSL 3's default.
# - xdotool, with which SignTests closes the error window of a refused request.
set -e
dpkg -s xdotool >/dev/null 2>&1 || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq xdotool >/dev/null; }
SEFAZ_HOST=nfe.sefaz.erp.example
grep -qE "^127\.0\.0\.1\s+(.*\s)?${SEFAZ_HOST//./\\.}(\s|$)" /etc/hosts || echo "127.0.0.1 $SEFAZ_HOST" >> /etc/hosts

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
