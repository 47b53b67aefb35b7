#!/usr/bin/env bash
# Fiscal area (local issuer): points the issuer library's tax-authority web services at the StandIn's SEFAZ
# stand-in. The library's setting SefazHost (HKLM\SOFTWARE\RalsaZo\InvoiceIssuer, Mono's file registry) names the
# host; the host name is mapped to this machine (the test server certificate covers *.sefaz.erp.example).
set -euo pipefail
host="nfe.sefaz.erp.example"
grep -q "[[:space:]]$host\b" /etc/hosts || echo "127.0.0.1 $host # cyrarel-fiscal" >> /etc/hosts
key=/etc/mono/registry/LocalMachine/software/ralsazo/invoiceissuer
mkdir -p "$key"
printf '<values>\n<value name="SefazHost"\ntype="string">%s</value>\n</values>\n' "$host" > "$key/values.xml"

# Test A1 certificate of the issuing company for the fiscal tests (issued by the test CA, which the SEFAZ stand-in
# trusts). Password 1234; PKCS#12 with -legacy, as Mono cannot read OpenSSL 3's default.
G="${STUBS_GENERATED:-$(cd "$(dirname "$0")/.." && pwd)/generated}"
if [ ! -f "$G/fiscal-a1.pfx" ]; then
  openssl req -newkey rsa:2048 -nodes -keyout "$G/fiscal-a1.key" -out "$G/fiscal-a1.csr" \
    -subj "/C=BR/O=ICP-Brasil/OU=Certificado PJ A1/CN=LOJA FISCAL TESTE LTDA:11222333000181" 2>/dev/null
  openssl x509 -req -in "$G/fiscal-a1.csr" -CA "$G/ca.crt" -CAkey "$G/ca.key" -CAcreateserial -days 3650 \
    -out "$G/fiscal-a1.crt" 2>/dev/null
  openssl pkcs12 -export -legacy -in "$G/fiscal-a1.crt" -inkey "$G/fiscal-a1.key" -out "$G/fiscal-a1.pfx" -passout pass:1234
  chmod 644 "$G/fiscal-a1.pfx"
fi
