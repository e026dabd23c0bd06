#!/bin/bash
# Instala o que falta (Mono, WCF/WinForms do Mono, Xvfb), compila tudo e roda os testes sob o Mono.
set -e
cd "$(dirname "$0")"
bash instalar.sh
dotnet build tests/Tests.csproj -c Release -nologo -v q
pacotes=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
export MONO_IOMAP=all
# Os testes e o agente que eles iniciam rodam na cultura pt-BR, como no Windows no Brasil.
export LANG=pt_BR.UTF-8
mono "$pacotes/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Release/net48/Tests.dll -parallel none -noshadow "$@"
