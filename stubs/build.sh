#!/usr/bin/env bash
# Builds the stand-ins of stubs/ into stubs/build/ and makes the site's Access files from their SQL.
# Then: export ODBCSYSINI=stubs/build (the Access ODBC driver's stand-in) and put stubs/ first on the PATH (explorer.exe).
set -euo pipefail
cd "$(dirname "$0")/.."
out=stubs/build
mkdir -p "$out"
odbc_dir=/usr/lib/$(gcc -print-multiarch)/odbc
gcc -shared -fPIC -O2 -o "$out/libaccessodbc.so" stubs/AccessOdbc.c -I/usr/include \
    -DSQLITE_ODBC_DRIVER="\"$odbc_dir/libsqlite3odbc.so\"" \
    -Wl,--no-as-needed -L"$odbc_dir" -l:libsqlite3odbc.so -Wl,-rpath,"$odbc_dir" -ldl
printf '; Stand-in for the Microsoft Access ODBC driver (stubs/AccessOdbc.c), found through ODBCSYSINI.\n[Microsoft Access Driver (*.mdb)]\nDriver=%s\n' \
    "$PWD/$out/libaccessodbc.so" > "$out/odbcinst.ini"
# Here each Access file is a SQLite file of the same name, made from the SQL beside it when it is missing.
for pair in ASP/Language.sql:ASP/Language.lan ASP/USER.sql:ASP/USER.lan \
            ASP/mdr/SecurityV1.sql:ASP/mdr/SecurityV1.mdb; do
    [ -f "${pair#*:}" ] || sqlite3 "${pair#*:}" < "${pair%%:*}"
done
mcs -nologo -out:"$out/TdsServer.exe" -r:System.Data -r:Mono.Data.Sqlite stubs/TdsServer.cs
