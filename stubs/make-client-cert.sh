#!/usr/bin/env bash
# Machine set-up, not part of the plug-in: makes a self-signed client certificate whose subject is the
# CertSubjectName of src/App.config and puts it where Mono's CurrentUser store (MY) and its verifier
# (Trust) find it. Running it again replaces that certificate.
set -euo pipefail
cd "$(dirname "$0")/.."
subject=$(sed -n 's/.*key="CertSubjectName" value="\([^"]*\)".*/\1/p' src/App.config)
store="$HOME/.config/.mono"
mkdir -p "$store/certs/MY" "$store/new-certs/Trust"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$subject" \
    -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
openssl x509 -in "$work/cert.pem" -outform DER -out "$store/certs/MY/$subject.cer"
cp "$work/cert.pem" "$store/new-certs/Trust/$(openssl x509 -in "$work/cert.pem" -noout -subject_hash).0"
echo "client certificate CN=$subject is in $store/certs/MY"
