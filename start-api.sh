#!/bin/bash
# Starts the program (inPoint.Core.API.Service.exe) on this machine: the local PostgreSQL and its
# database (schema/create-db.sh), a build of the program, then the program itself in the console on
# 127.0.0.1 (port $1, default 5080). Stop it with Ctrl+C.
set -euo pipefail
cd "$(dirname "$0")"
port="${1:-5080}"

if ! pg_lsclusters -h 2>/dev/null | grep -q online; then
    pg_ctlcluster 15 main start
fi
sh schema/create-db.sh
dotnet build inPoint.Core.API/inPoint.Core.API.csproj -c Release -nologo -clp:ErrorsOnly

# Its settings are read from the program's folder (appsettings.json, log4net.config, inPoint.Core.config).
cd inPoint.Core.API/bin/Release
exec mono inPoint.Core.API.Service.exe --console --IISPATH=. --urls="http://127.0.0.1:$port"
