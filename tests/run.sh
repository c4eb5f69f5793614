#!/usr/bin/env bash
# Builds the project, the example and the stand-ins, then runs all the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
# Every started engine keeps its receives waiting on pool threads, and Mono adds pool threads
# slowly unless it may have many per core.
export MONO_THREADS_PER_CPU=100
# Mono's System.Messaging over the RabbitMQ server on this machine.
export MONO_MESSAGING_PROVIDER=rabbitmq
dotnet build example/Example.csproj
dotnet build tests/VALRELIO.Runtime.Messaging.Tests
# The mail tests' MX lookup asks the DNS server that they start on 127.0.0.1: the tests' resolver names it.
unshare --mount bash -c 'mount --bind tests/resolv.conf /etc/resolv.conf && exec dotnet test tests/VALRELIO.Runtime.Messaging.Tests --no-build'
