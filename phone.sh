#!/usr/bin/env bash
# Starts the replacement of the distributor's API (stubs/Api) in the background on this machine, then the
# stand-in phone (stubs/Phone) pointed at it, reading commands from standard input; the API stops when
# the phone quits. The API keeps its state in the phone's data folder, so the next start continues it.
set -euo pipefail
cd "$(dirname "$0")"
export API_URL="${API_URL:-http://127.0.0.1:5121}"
export API_STATE="${API_STATE:-${PHONE_DATA:-.phone-data}/api-state.json}"
mkdir -p "$(dirname "$API_STATE")"
dotnet build stubs/Api -nologo -v q -tl:off -clp:ErrorsOnly >&2
dotnet build stubs/Phone -nologo -v q -tl:off -clp:ErrorsOnly >&2
dotnet stubs/Api/bin/Debug/net10.0/Api.dll --urls "$API_URL" </dev/null &
api=$!
trap 'kill $api 2>/dev/null' EXIT
until curl -s -o /dev/null "$API_URL/api5/api/YOUR_API_KEY/Ciudades"; do sleep 0.2; done
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
