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
