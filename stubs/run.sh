#!/usr/bin/env bash
# Starts the licence server stand-in (127.0.0.1:5001) and the host stand-in with the plug-in (127.0.0.1:5000).
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/Host/Host.csproj
dotnet build stubs/LicenceServer/LicenceServer.csproj
dotnet run --no-build --project stubs/LicenceServer -- --urls http://127.0.0.1:5001 &
licence=$!
trap 'kill $licence' EXIT
export MELVEVO_LICENCE_SERVER=http://127.0.0.1:5001
cd stubs/Host && dotnet run --no-build -- --urls http://127.0.0.1:5000
