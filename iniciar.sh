#!/bin/bash
# Instala o que falta (instalar.sh), compila e inicia os substitutos (stubs/) e o agente (sob Xvfb quando não há tela).
# Uso: bash iniciar.sh [endereço do agente, padrão http://localhost:8092/]
cd "$(dirname "$0")"
bash instalar.sh || exit 1
export MONO_IOMAP=all
# A cultura pt-BR, como no Windows no Brasil (o Mono a tira de LANG): o agente converte valores com vírgula decimal.
export LANG=pt_BR.UTF-8
dotnet build stubs/Stubs.csproj -c Release -nologo -v q > /dev/null && dotnet build 002_BLL/Agente.csproj -c Release -nologo -v q > /dev/null || exit 1
(cd stubs/bin/Release/net48 && exec mono Stubs.exe) &
stubs=$!
trap 'kill $stubs 2>/dev/null' EXIT
xvfb=""; [ -z "$DISPLAY" ] && xvfb="xvfb-run -a"
# O agente roda na pasta dos seus binários: o certificado de configuracao.xml é relativo a ela.
cd 002_BLL/bin/Release/net48 && $xvfb mono Agente.exe "$@"
