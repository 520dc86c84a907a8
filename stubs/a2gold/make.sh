#!/bin/sh
# Stand-in for an "Anstoss 2 Gold" game folder: writes one to $1 (default stubs/a2gold/game), made by
# GameFolder in tests/ELRIRIXPatch.Tests from the patches' own bytes and texts; "packed" as $2 gives
# a packed exe instead. Needs the test project built (dotnet build tests/ELRIRIXPatch.Tests).
set -e
here=$(cd "$(dirname "$0")" && pwd)
bin="$here/../../tests/ELRIRIXPatch.Tests/bin/Debug/net48"
out=$(realpath -m "${1:-$here/game}")
packed=false; [ "$2" = packed ] && packed=true
csharp -r:"$bin/ELRIRIX-Patch.exe" -r:"$bin/ELRIRIXPatch.Tests.dll" -e "GameFolder.Write(\"$out\", $packed);" > /dev/null
echo "$out"
