#!/bin/bash
# Local server (bar tabs) setup: CUPS print queues that stand in for the kitchen, bar, bill and
# label printers, each printing to PDF with cups-pdf into /var/spool/cyrarel-printers/<queue>/ (one
# place for every checkout of the repository, as the queues are the machine's), and
# the program's printer slots (registry value BarTabPrinterName, "Label,Queue;..." for slots 1..10)
# pointed at them. Idempotent; run as root.
set -euo pipefail

PRINTERS_OUT=/var/spool/cyrarel-printers

need=()
for pkg in cups cups-client printer-driver-cups-pdf poppler-utils libsqlcipher0 libgdiplus; do
    dpkg -s "$pkg" >/dev/null 2>&1 || need+=("$pkg")
done
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends "${need[@]}"
fi

# CUPS scheduler
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
    cupsd
    for _ in $(seq 1 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
fi

# Queues: slot 1 bill (Caixa), 2 kitchen (Cozinha), 3 bar (Bar); Etiquetas is the default printer
# (item tickets go to the default printer).
for queue in Caixa Cozinha Bar Etiquetas; do
    mkdir -p "$PRINTERS_OUT/$queue"
    chmod 0777 "$PRINTERS_OUT/$queue"
    cat > "/etc/cups/cups-pdf-$queue.conf" <<CONF
Out $PRINTERS_OUT/$queue
AnonDirName $PRINTERS_OUT/$queue
Label 0
TitlePref 1
Grp lpadmin
CONF
    if ! lpstat -v "$queue" >/dev/null 2>&1; then
        lpadmin -p "$queue" -E -v "cups-pdf:/$queue" -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
    fi
    cupsenable "$queue" || true
    cupsaccept "$queue" || true
done
lpadmin -d Etiquetas

# Printer slots in the program's registry (Mono's file registry), unless already configured.
csharp -e '
var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenvaLix");
var current = key.GetValue("BarTabPrinterName") as string;
if (string.IsNullOrEmpty(current))
    key.SetValue("BarTabPrinterName", "CAIXA,Caixa;COZINHA,Cozinha;BAR,Bar");
key.Close();
' >/dev/null
