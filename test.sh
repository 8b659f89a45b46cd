#!/usr/bin/env bash
# Installs what is missing, starts the printer and the mail server that stand in for the device and
# the server, builds the add-in, the stand-ins, the example and the tests, and runs the tests.
set -eu
cd "$(dirname "$0")"
pkgs="mono-complete xvfb xauth cups printer-driver-cups-pdf python3-aiosmtpd"
dpkg -s $pkgs >/dev/null 2>&1 || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $pkgs >/dev/null; }

# The printer: CUPS with cups-pdf as the default printer. PDFs land in ~/PDF of the user who prints.
lpstat -r 2>/dev/null | grep -q "is running" ||
  { pkill -x cupsd || true; while pgrep -x cupsd >/dev/null; do sleep 0.2; done; cupsd; }
for i in $(seq 300); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF

# The SMTP server: aiosmtpd on this machine, which smtp.mailhost.example points at. Mail lands in a maildir.
grep -q " smtp.mailhost.example" /etc/hosts || echo "127.0.0.1 smtp.mailhost.example" >> /etc/hosts
mail=/tmp/pdfcourier-mail
mkdir -p $mail/tmp $mail/new $mail/cur
pgrep -f "aiosmtpd -n -l 127.0.0.1:25" >/dev/null ||
  { /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox $mail </dev/null >/tmp/pdfcourier-smtpd.log 2>&1 & }
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null && break; sleep 0.2; done

dotnet build example -c Release -nologo -v q
dotnet build tests -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
timeout 600 xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/PDFCourier.Tests.dll
