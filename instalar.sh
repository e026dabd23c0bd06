#!/bin/bash
# Instala o que falta para rodar sob o Mono: Mono, WCF/WinForms do Mono e Xvfb (chamado por verificar.sh e iniciar.sh).
faltam=""
for pacote in mono-devel libmono-system-servicemodel-web4.0-cil libmono-system-windows-forms4.0-cil xvfb; do
    dpkg -s "$pacote" > /dev/null 2>&1 || faltam="$faltam $pacote"
done
if [ -n "$faltam" ]; then
    sudo=""; [ "$(id -u)" != 0 ] && sudo=sudo
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq $faltam > /dev/null
fi
