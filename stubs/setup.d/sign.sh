#!/bin/bash
# sign area: the tax authority's web services (stubs/StandIn/Sefaz.cs) answer under this host name, which the
# invoice-issuer stand-in names in `provider` (SEFAZ_URL, default https://nfe.sefaz.erp.example). Idempotent.
set -e
SEFAZ_HOST=nfe.sefaz.erp.example
grep -qE "^127\.0\.0\.1\s+.*\b${SEFAZ_HOST//./\\.}\b" /etc/hosts || echo "127.0.0.1 $SEFAZ_HOST" >> /etc/hosts
