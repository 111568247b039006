#!/bin/sh
# Certificado TLS do stand-in do AACBS (127.0.0.1): gerado uma vez, fora do repositório, e posto
# no repositório de certificados confiáveis que o Mono lê (cert-sync --user), como numa máquina
# de usuário. O stand-in lê o PFX daqui.
set -e
pasta="${XDG_DATA_HOME:-$HOME/.local/share}/evvinor-aacbs"
mkdir -p "$pasta"
if [ ! -f "$pasta/aacbs.pfx" ]; then
    # O Mono guarda um certificado por nome (hash do subject): um número aleatório no nome evita
    # que outro certificado "127.0.0.1" tome o lugar deste.
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1/OU=AACBS stand-in $(od -An -N8 -tx1 /dev/urandom | tr -d ' ')" \
        -addext "subjectAltName=IP:127.0.0.1" -addext "basicConstraints=critical,CA:FALSE" \
        -addext "extendedKeyUsage=serverAuth" -keyout "$pasta/aacbs.key" -out "$pasta/aacbs.crt" 2>/dev/null
    # PKCS#12 com os algoritmos que o Mono lê.
    openssl pkcs12 -export -inkey "$pasta/aacbs.key" -in "$pasta/aacbs.crt" -out "$pasta/aacbs.pfx" -passout pass: \
        -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
    rm "$pasta/aacbs.key"
fi
cert-sync --quiet --user "$pasta/aacbs.crt"
