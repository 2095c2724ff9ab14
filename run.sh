#!/bin/bash
# Starts one part of Back end under Mono:
#   ./run.sh KnockUtilities [restoreDefault|fixErrors]    ./run.sh KnockSettings
# It stands in for the installer: it builds, lays out the install folder ($KNOCK_HOME, or
# ./install) where parts of it are missing, and points the data path's registry value at its
# Data/ folder in a registry of the install folder's own.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
PART="${1:?usage: ./run.sh KnockUtilities|KnockSettings [switch]}"
shift
INSTALL="${KNOCK_HOME:-$ROOT/install}"
mkdir -p "$INSTALL/Data" "$INSTALL/Messages/Relay" "$INSTALL/Messages/Retry"
INSTALL="$(cd "$INSTALL" && pwd)"
# Building KnockSettings builds KnockUtilities too, and puts both beside each other.
dotnet build "$ROOT/KnockSettings" -v q --nologo >&2
cp "$ROOT"/KnockSettings/bin/Debug/net48/*.exe "$INSTALL/"
touch "$INSTALL/HelpFiles.chm"
DATA="$INSTALL/Data"
[ -f "$DATA/template.mdb" ] || sqlite3 "$DATA/template.mdb" < "$ROOT/KnockUtilities/template.sql"
[ -f "$DATA/knockitV2.mdb" ] || cp "$DATA/template.mdb" "$DATA/knockitV2.mdb"
for f in myXMLSettings.xsd myXMLSettings.xml; do [ -f "$DATA/$f" ] || cp "$ROOT/KnockSettings/$f" "$DATA/"; done
export MONO_REGISTRY_PATH="$INSTALL/registry"
KEY="$MONO_REGISTRY_PATH/LocalMachine/software/caldenor networks/mydatapath"
mkdir -p "$KEY"
printf '<values>\n<value name="DataPath"\ntype="string">%s/</value>\n</values>\n' "$DATA" > "$KEY/values.xml"
cd "$INSTALL"
exec mono "$INSTALL/$PART.exe" "$@"
