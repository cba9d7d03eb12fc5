#!/usr/bin/env bash
# Starts the server on this machine with the local settings of this folder.
#   bash SeldaRen/local/start.sh [port]          (default port 5080, http://127.0.0.1:<port>)
# Like SeldaRen.Bootstrap it writes a machine settings file (Kestrel URL, local mode) beside a copy
# of Evvovio.ini, Features.xml and Config/ in the data folder ($SELDAREN_DATA, default ./data
# here), and points the settings and the log (<data folder>/logs) at them. The SQL Server
# stand-in keeps its databases in $SQLSERVER_STANDIN_FOLDER (default: <data folder>/databases).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
port="${1:-5080}"
data="${SELDAREN_DATA:-$here/data}"
mkdir -p "$data"
for f in Evvovio.ini Features.xml Config; do
  [ -e "$data/$f" ] || cp -r "$here/$f" "$data/"
done
cat > "$data/SeldaRen.machine.settings.json" <<JSON
{
  "Kestrel": { "Endpoints": { "Http": { "Url": "http://127.0.0.1:$port" } } },
  "LocalMode": { "IsLocalMode": true },
  "EvvovioData": { "Ini": "$data/Evvovio.ini", "FeaturesPath": "$data/Features.xml" },
  "Serilog": { "WriteTo": [ { "Name": "File", "Args": { "path": "$data/logs/SeldaRen.log" } } ] }
}
JSON
export SQLSERVER_STANDIN_FOLDER="${SQLSERVER_STANDIN_FOLDER:-$data/databases}"
cd "$data"
exec dotnet run --project "$here/.." -- -settings:"$here/SeldaRen.settings.json" -machinesettings:"$data/SeldaRen.machine.settings.json"
