#!/bin/bash
# Starts the server stand-ins on 127.0.0.1 and then the app (AndroidHost) in ./appdata.
# In the app, open "Ustawienia serwera" on the login page and enter 127.0.0.1 as both the
# internal and the external address and 9995 as the port; log in as jan / tajne1.
set -e
cd "$(dirname "$0")"
dotnet build MobileAppMvvm.sln -v q -nologo
mkdir -p appdata/servers
dotnet stubs/FourMagServer/bin/Debug/net10.0/FourMagServer.dll 9995 appdata/servers/fourmag &
FOURMAG=$!
dotnet stubs/WebServices/bin/Debug/net10.0/WebServices.dll 9996 appdata/servers/webservices &
WEB=$!
trap 'kill $FOURMAG $WEB 2>/dev/null' EXIT
export MOBILEAPP_REST_URL=http://127.0.0.1:9996/
export TMPDIR="$PWD/appdata/cache/"
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll appdata
