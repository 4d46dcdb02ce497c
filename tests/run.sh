#!/usr/bin/env bash
# Builds once, then runs each group of tests in a test host of its own, one after another (the station exits
# while another process of its name runs): a test host that Mono itself aborts (seen rarely, a heap fault in
# native drawing code) or hangs (seen once: a host spinning at full CPU, which --blame-hang-timeout stops) then
# costs only its group's rerun.
set -u
cd "$(dirname "$0")/.."
stubs/serial/build.sh || exit 1
export LD_PRELOAD="$PWD/stubs/serial/ptyshim.so" MONO_IOMAP=all
dotnet build PelviRio.sln || exit 1
hang="--blame-hang-timeout 3m --blame-hang-dump-type none"   # no test takes a minute
rc=0
for group in '!~PelviRio.Tests.Station' StationBuildTests StationStartTests StationHubJobTests StationDoorTests StationPackageTests StationCloudTests; do
  case "$group" in '!~'*) filter="FullyQualifiedName$group" ;; *) filter="FullyQualifiedName~PelviRio.Tests.$group" ;; esac
  # A test host that Mono itself crashes or hangs (a native abort, not a failed test) runs its group once more.
  xvfb-run -a dotnet test PelviRio.sln --no-build --filter "$filter" $hang 2>&1 | tee /tmp/pelvirio-tests.log   # "Test Run Aborted" comes on stderr
  if [ "${PIPESTATUS[0]}" -ne 0 ]; then
    grep -q "Test Run Aborted" /tmp/pelvirio-tests.log && xvfb-run -a dotnet test PelviRio.sln --no-build --filter "$filter" $hang || rc=1
  fi
done
exit $rc
