#!/usr/bin/env bash
# Contingency NFC-e: the issuer's A1 certificate of the offline NFC-e settings (NfceOfflineCertificatePath),
# issued by the test CA to the test company (CNPJ in the subject, as ICP-Brasil e-CNPJ certificates carry it).
# Idempotent.
set -euo pipefail
cd "$STUBS_GENERATED"

if [ ! -f nfce-offline.pfx ]; then
  openssl req -newkey rsa:2048 -nodes -subj "/CN=EMPRESA TESTE NFCE LTDA:12345678000195" -keyout nfce-offline.key -out nfce-offline.csr 2>/dev/null
  printf 'keyUsage=digitalSignature,nonRepudiation,keyEncipherment\nextendedKeyUsage=clientAuth,emailProtection\n' > nfce-offline.ext
  openssl x509 -req -in nfce-offline.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile nfce-offline.ext -out nfce-offline.crt 2>/dev/null
  # Mono reads only the old PKCS#12 encryption
  openssl pkcs12 -export -legacy -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 \
    -in nfce-offline.crt -inkey nfce-offline.key -certfile ca.crt -passout pass:1234 -out nfce-offline.pfx
fi
