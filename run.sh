#!/usr/bin/env bash
# Builds and runs SelfEvaluation on this machine (Mono, fastcgi-mono-server4 behind nginx, the stand-ins of stubs/).
#   ./run.sh start [--plugins Partners|Galrovia] [--env Development|Production]   start everything; Ctrl+C stops it
#   ./run.sh test                                                                   build, start for a test run, run tests, stop
#   ./run.sh build                                                                  build only
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
WEB="$ROOT/004_SelfEvaluation/web"
SITE_PORT=8080; FASTCGI_PORT=9000; SQL_PORT=14330
PIDS=()

build() {
    dotnet build "$ROOT/SelfEvaluation.slnx" -nologo -v q -clp:ErrorsOnly
}

stop_all() {
    for pid in "${PIDS[@]:-}"; do [ -n "$pid" ] && kill "$pid" 2>/dev/null || true; done
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    wait 2>/dev/null || true
    PIDS=()
}

wait_for_port() {
    for _ in $(seq 1 120); do (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.5; done
    echo "nothing answers on port $1" >&2; return 1
}

# start_services PLUGINS ENV: the SQL Server replacement (first start loads the schema), then the site.
start_services() {
    local plugins="$1" environment="$2"
    mkdir -p "$RUN/data" "$RUN/tmp" "$WEB/App_Data"
    for port in $SITE_PORT $FASTCGI_PORT $SQL_PORT; do
        if (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; then echo "port $port is in use: is the site already running?" >&2; exit 1; fi
    done
    local load=()
    [ -f "$RUN/data/SelfEvalDb.db" ] || load=(--load "SelfEvalDb=$ROOT/004_SelfEvaluation/Database/Schema.sql" --load "SelfEvalDb=$ROOT/004_SelfEvaluation/Database/FirstAdministrator.sql")
    dotnet "$ROOT/.run/bin/SqlServer/SqlServer.dll" --port $SQL_PORT --data "$RUN/data" "${load[@]}" > "$RUN/sqlserver.log" 2>&1 &
    PIDS+=($!)
    wait_for_port $SQL_PORT

    cat > "$WEB/App_Data/run.config" <<CONFIG
<appSettings>
  <add key="RuntimeEnvironment" value="$environment" />
  <add key="PluginsAssembly" value="SelfEvaluation.Plugins.$plugins.dll" />
  <add key="WorkflowPluginTypeName" value="SelfEvaluation.Plugins.$plugins.WorkflowPlugin" />
  <add key="QueuePluginTypeName" value="SelfEvaluation.Plugins.$plugins.QueuePlugin" />
  <add key="AuthenticationPluginTypeName" value="SelfEvaluation.Plugins.$plugins.AuthenticationPlugin" />
  <add key="AssessmentsPluginTypeName" value="SelfEvaluation.Plugins.$plugins.AssessmentsPlugin" />
  <add key="NavigationPluginTypeName" value="SelfEvaluation.Plugins.$plugins.NavigationPlugin" />
  <add key="AdministrationPluginTypeName" value="SelfEvaluation.Plugins.$plugins.AdministrationPlugin" />
  <add key="PrivilegeManagerPluginTypeName" value="SelfEvaluation.Plugins.$plugins.PrivilegeManager" />
  <add key="FileStorePluginTypeName" value="SelfEvaluation.Plugins.$plugins.FileStore" />
</appSettings>
CONFIG
    rm -f "$WEB/bin/configuration.serialized"
    fastcgi-mono-server4 --applications="/:$WEB" --socket="tcp:127.0.0.1:$FASTCGI_PORT" --printlog > "$RUN/fastcgi.log" 2>&1 &
    PIDS+=($!)
    sed -e "s|@RUN@|$RUN|g" -e "s|@WEB@|$WEB|g" -e "s|@SITE_PORT@|$SITE_PORT|g" -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" \
        "$ROOT/004_SelfEvaluation/nginx.conf" > "$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf"
    wait_for_port $SITE_PORT
    wait_for_port $FASTCGI_PORT
}

case "${1:-}" in
    build)
        build ;;
    start)
        shift; plugins=Partners; environment=Development
        while [ $# -gt 0 ]; do
            case "$1" in
                --plugins) plugins="$2"; shift 2 ;;
                --env) environment="$2"; shift 2 ;;
                *) echo "unknown option $1" >&2; exit 2 ;;
            esac
        done
        RUN="$ROOT/.run/site"
        build
        trap stop_all EXIT INT TERM
        start_services "$plugins" "$environment"
        echo "SelfEvaluation ($plugins plugins, $environment) is at http://127.0.0.1:$SITE_PORT/  (Ctrl+C stops it)"
        wait ;;
    test)
        RUN="$ROOT/.run/test"
        rm -rf "$RUN"
        build ;;
    *)
        sed -n '2,6p' "$0"; exit 2 ;;
esac
