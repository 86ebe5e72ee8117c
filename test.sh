#!/usr/bin/env bash
# Builds everything, then runs the tests one test class per process: each class starts the app
# afresh, as a phone would, instead of inheriting the pages earlier classes left running.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CalleRo.sln
status=0
for arquivo in tests/CalleRo.Tests/*Tests.cs tests/CalleRo.Tests/Jobs/*Tests.cs; do
    classe=$(basename "$arquivo" .cs)
    dotnet test tests/CalleRo.Tests --no-build --filter "FullyQualifiedName~.$classe." || status=1
done
exit $status
