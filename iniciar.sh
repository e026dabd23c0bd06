#!/bin/bash
# Inicia os substitutos (stubs/, se compilados) e o agente (sob Xvfb quando não há tela).
# Uso: bash iniciar.sh [endereço do agente, padrão http://localhost:8092/]
cd "$(dirname "$0")"
export MONO_IOMAP=all
if [ -f stubs/bin/Release/net48/Stubs.exe ]; then
    (cd stubs/bin/Release/net48 && exec mono Stubs.exe) &
    stubs=$!
    trap 'kill $stubs 2>/dev/null' EXIT
fi
xvfb=""; [ -z "$DISPLAY" ] && xvfb="xvfb-run -a"
# O agente roda na pasta dos seus binários: o certificado de configuracao.xml é relativo a ela.
cd 002_BLL/bin/Release/net48 && $xvfb mono Agente.exe "$@"
