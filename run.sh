#!/usr/bin/env bash
# Builds and runs SelfEvaluation on this machine (Mono, fastcgi-mono-server4 behind nginx, the stand-ins of stubs/).
#   ./run.sh start [--plugins Partners|Galrovia] [--env Development|Production]   start everything; Ctrl+C stops it
#   ./run.sh test                                                                   build, start for each test run, run tests, stop
#   ./run.sh example                                                                the Elrerex and Priraria libraries' example
#   ./run.sh build                                                                  build only
# Ports can be set with SITE_PORT, FASTCGI_PORT, SQL_PORT and SIGNIN_PORT; SMTP_OFF=1 starts no SMTP stand-in.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
PIDS=(); SITE_PIDS=()

build() {
    dotnet build "$ROOT/SelfEvaluation.slnx" -nologo -v q -clp:ErrorsOnly
    for stub in SqlServer SignIn Smtp; do
        dotnet build "$ROOT/stubs/$stub/$stub.csproj" -nologo -v q -clp:ErrorsOnly -c Release -o "$ROOT/.run/bin/$stub"
    done
}

stop_site() {
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    for pid in "${SITE_PIDS[@]:-}"; do [ -n "$pid" ] && kill "$pid" 2>/dev/null && wait "$pid" 2>/dev/null || true; done
    SITE_PIDS=()
    while port_open $SITE_PORT || port_open $FASTCGI_PORT; do sleep 0.2; done
}

stop_all() {
    stop_site
    for pid in "${PIDS[@]:-}"; do [ -n "$pid" ] && kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
    PIDS=()
}

port_open() { (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

wait_for_port() {
    for _ in $(seq 1 240); do port_open "$1" && return 0; sleep 0.5; done
    echo "nothing answers on port $1 (see $RUN)" >&2; return 1
}

# The stand-ins: the SQL Server replacement (a new database gets its schema; SelfEvalDb also the first
# administrator), the sign-in service and the SMTP server.
start_stand_ins() {
    for port in $SITE_PORT $FASTCGI_PORT $SQL_PORT $SIGNIN_PORT; do
        if port_open $port; then echo "port $port is in use: is the site already running?" >&2; exit 1; fi
    done
    mkdir -p "$RUN/data" "$RUN/tmp" "$RUN/mail"
    local load=()
    [ -f "$RUN/data/SelfEvalDb.db" ] || load=(--load "SelfEvalDb=$ROOT/SelfEvaluation/Database/Schema.sql"
                                              --load "SelfEvalDb=$ROOT/SelfEvaluation/Database/FirstAdministrator.sql")
    [ -f "$RUN/data/CAPS.db" ] || load+=(--load "CAPS=$ROOT/stubs/Caps/Schema.sql")
    dotnet "$ROOT/.run/bin/SqlServer/SqlServer.dll" --port $SQL_PORT --data "$RUN/data" "${load[@]}" > "$RUN/sqlserver.log" 2>&1 &
    PIDS+=($!)
    dotnet "$ROOT/.run/bin/SignIn/SignIn.dll" --port $SIGNIN_PORT --users "$ROOT/stubs/SignIn/users.txt" > "$RUN/signin.log" 2>&1 &
    PIDS+=($!)
    if [ -z "${SMTP_OFF:-}" ] && ! port_open 25; then
        dotnet "$ROOT/.run/bin/Smtp/Smtp.dll" --port 25 --out "$RUN/mail" > "$RUN/smtp.log" 2>&1 &
        PIDS+=($!)
        wait_for_port 25
    fi
    wait_for_port $SQL_PORT
    wait_for_port $SIGNIN_PORT
}

# start_site PLUGINS ENVIRONMENT: a copy of the web root in $RUN/web, set for this run, served by
# fastcgi-mono-server4 behind nginx.
start_site() {
    local plugins="$1" environment="$2"
    rm -rf "$RUN/web"
    cp -a "$ROOT/SelfEvaluation/web" "$RUN/web"
    rm -f "$RUN/web/bin/configuration.serialized"
    sed -i -e "s/Data Source=127.0.0.1,14330;/Data Source=127.0.0.1,$SQL_PORT;/g" \
           -e "s|http://127.0.0.1:8099/|http://127.0.0.1:$SIGNIN_PORT/|" "$RUN/web/Web.config"
    mkdir -p "$RUN/web/App_Data"
    cat > "$RUN/web/App_Data/run.config" <<CONFIG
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
    fastcgi-mono-server4 --applications="/:$RUN/web" --socket="tcp:127.0.0.1:$FASTCGI_PORT" --printlog > "$RUN/fastcgi.log" 2>&1 &
    SITE_PIDS+=($!)
    sed -e "s|@RUN@|$RUN|g" -e "s|@SITE_PORT@|$SITE_PORT|g" -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" \
        "$ROOT/SelfEvaluation/nginx.conf" > "$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf"
    wait_for_port $SITE_PORT
    wait_for_port $FASTCGI_PORT
}

# The example of the Elrerex and Priraria plugin libraries (examples/PluginLibraries), run on Mono against the SQL
# Server replacement.
run_example() {
    (cd "$ROOT/examples/PluginLibraries/bin/Debug" && rm -f configuration.serialized &&
        mono PluginLibrariesExample.exe "Data Source=127.0.0.1,$SQL_PORT;Initial Catalog=SelfEvalDb;User ID=sa;Password=x;Encrypt=false")
}

# run_tests PLUGINS ENVIRONMENT FILTER: the tests of one run of the site.
run_tests() {
    start_site "$1" "$2"
    SITE_URL="http://127.0.0.1:$SITE_PORT/" MAIL_DIR="$RUN/mail" \
    SQL_CONNECTION="Data Source=127.0.0.1,$SQL_PORT;Initial Catalog=SelfEvalDb;User ID=sa;Password=x;Encrypt=false" \
        dotnet test "$ROOT/tests/SelfEvaluation.Tests.csproj" -nologo --no-build --filter "$3"
    stop_site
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
        RUN="$ROOT/.run/site"; SITE_PORT=${SITE_PORT:-8080}; FASTCGI_PORT=${FASTCGI_PORT:-9000}
        SQL_PORT=${SQL_PORT:-14330}; SIGNIN_PORT=${SIGNIN_PORT:-8099}
        build
        trap stop_all EXIT INT TERM
        start_stand_ins
        start_site "$plugins" "$environment"
        echo "SelfEvaluation ($plugins plugins, $environment) is at http://127.0.0.1:$SITE_PORT/  (Ctrl+C stops it)"
        wait ;;
    example)
        RUN="$ROOT/.run/example"; SITE_PORT=${SITE_PORT:-8280}; FASTCGI_PORT=${FASTCGI_PORT:-9300}
        SQL_PORT=${SQL_PORT:-14630}; SIGNIN_PORT=${SIGNIN_PORT:-8299}; SMTP_OFF=1
        rm -rf "$RUN"
        build
        trap stop_all EXIT INT TERM
        start_stand_ins
        run_example ;;
    test)
        RUN="$ROOT/.run/test"; SITE_PORT=${SITE_PORT:-8180}; FASTCGI_PORT=${FASTCGI_PORT:-9100}
        SQL_PORT=${SQL_PORT:-14430}; SIGNIN_PORT=${SIGNIN_PORT:-8199}
        rm -rf "$RUN"
        build
        dotnet build "$ROOT/tests/SelfEvaluation.Tests.csproj" -nologo -v q -clp:ErrorsOnly
        trap stop_all EXIT INT TERM
        start_stand_ins
        run_tests Partners Development "Run!=Production&Run!=Galrovia"
        run_tests Partners Production "Run=Production"
        run_tests Galrovia SysDev "Run=Galrovia" ;;
    *)
        sed -n '2,7p' "$0"; exit 2 ;;
esac
