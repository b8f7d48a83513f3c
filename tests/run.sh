#!/bin/bash
# Builds, then prints through the CUPS-PDF stand-in queue "barcode" and reads the PDFs that each run made.
cd "$(dirname "$0")/.." && dotnet build -v q --nologo || exit 1
pgrep -x cupsd >/dev/null || cupsd || exit 1
lpstat -p barcode >/dev/null 2>&1 || lpadmin -p barcode -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_noopt.ppd -o Label-default=1 || exit 1
passed=0 failed=0 stamp=$(mktemp)
trap 'rm -f "$stamp"' EXIT
check() { if [ "$1" = "$2" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $3: got '$1', want '$2'"; fi; }

# print ARGS: runs the program, waits until the queue is empty, then sets pdfs to the PDFs that this run made.
print() {
  touch "$stamp"
  mono bin/Debug/net48/UPSILON_Barcode.exe "$@"; code=$?
  for i in $(seq 30); do [ -z "$(lpstat -o barcode)" ] && break; sleep 1; done
  mapfile -t pdfs < <(find "$HOME/PDF" -name '*.pdf' -newer "$stamp" 2>/dev/null)
}
size() { pdfinfo "$1" | sed -n 's/^Page size: *\([0-9.]* x [0-9.]*\) pts.*/\1/p'; }
image() { pdfimages -list "$1" | awk 'NR == 3 { print $4 "x" $5, $13, $14 }'; }

print barcode tests/barcode.png 2 A5
check "$code ${#pdfs[@]}" "0 2" "job: exit code and PDFs"
for f in "${pdfs[@]}"; do
  check "$(size "$f")" "420 x 594" "job: A5 page"
  check "$(image "$f" | cut -d' ' -f1)" "162x40" "job: the barcode image"
done

print barcode tests/barcode.png 1 NoSuchPaper
check "${#pdfs[@]} $(size "${pdfs[0]}")" "1 595 x 841" "unknown paper: the default A4"

print barcode tests/tall.png 1 A5
read -r dims xppi ppi < <(image "${pdfs[0]}"); height=$((1500 * 72 / ${ppi:-1}))
check "$dims $((height <= 594 && height > 560)) $xppi" "500x1500 1 $ppi" "tall image: drawn height fits A5, aspect kept"

print NoSuchPrinter tests/barcode.png 1 A5
check "$code ${#pdfs[@]}" "1 0" "unknown printer: exit code and PDFs"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
