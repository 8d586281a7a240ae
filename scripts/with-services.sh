#!/usr/bin/env bash
# Installs (once) and starts on loopback the services the programs and tests need: PostgreSQL,
# Redis, RabbitMQ, Azurite (Azure Blob storage emulator) and the Vault stand-in in stubs/. Then it
# exports their connection settings and runs the given command, e.g.
#   bash scripts/with-services.sh dotnet test
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
STATE="$ROOT/.services"
mkdir -p "$STATE"
up() { (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for _ in $(seq 1 120); do up "$1" && return 0; sleep 1; done; echo "port $1 did not open" >&2; return 1; }

if ! command -v redis-server >/dev/null || ! command -v rabbitmq-server >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq redis-server rabbitmq-server postgresql >/dev/null
fi
if [ ! -x "$STATE/azurite/node_modules/.bin/azurite-blob" ]; then
  npm install --silent --no-audit --no-fund --prefix "$STATE/azurite" azurite@3.37.0 >/dev/null
fi

# PostgreSQL refuses to run as root: pg_ctlcluster starts it as its owner, postgres.
if ! up 5432; then
  read -r PG_VERSION PG_CLUSTER _ < <(pg_lsclusters -h | head -n 1)
  pg_ctlcluster "$PG_VERSION" "$PG_CLUSTER" start
  wait_for 5432
  su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres';\""
fi
# Redis runs as a cluster of three primaries, as RedisClusterConnection is named for.
if ! up 7001; then
  for port in 7001 7002 7003; do
    mkdir -p "$STATE/redis-$port" && rm -f "$STATE/redis-$port/nodes.conf"
    (cd "$STATE/redis-$port" && redis-server --bind 127.0.0.1 --port "$port" --cluster-enabled yes --save '' --daemonize yes >/dev/null)
    wait_for "$port"
  done
  redis-cli --cluster create 127.0.0.1:7001 127.0.0.1:7002 127.0.0.1:7003 --cluster-replicas 0 --cluster-yes >/dev/null
  until redis-cli -p 7001 cluster info | grep -q cluster_state:ok; do sleep 1; done
fi
if ! up 5672; then
  RABBITMQ_NODE_IP_ADDRESS=127.0.0.1 ERL_EPMD_ADDRESS=127.0.0.1 rabbitmq-server -detached
  wait_for 5672
fi
up 10000 || { setsid nohup "$STATE/azurite/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 \
  --location "$STATE/azurite-data" --skipApiVersionCheck --silent >"$STATE/azurite.log" 2>&1 </dev/null & }

export DB_CONNECTION_STRING="${DB_CONNECTION_STRING:-Host=127.0.0.1;Port=5432;Database=postgres;Username=postgres;Password=postgres}"
export RABBITMQ_HOST="${RABBITMQ_HOST:-127.0.0.1}" RABBITMQ_PORT="${RABBITMQ_PORT:-5672}"
export RABBITMQ_USER="${RABBITMQ_USER:-guest}" RABBITMQ_PASSWORD="${RABBITMQ_PASSWORD:-guest}"
export REDIS_CONNECTION_STRING="${REDIS_CONNECTION_STRING:-127.0.0.1:7001,127.0.0.1:7002,127.0.0.1:7003}"
export AZURE_STORAGE_CONNECTION_STRING="${AZURE_STORAGE_CONNECTION_STRING:-UseDevelopmentStorage=true}"
export VAULT_ADDR="${VAULT_ADDR:-http://127.0.0.1:8200}" VAULT_TOKEN="${VAULT_TOKEN:-local-dev-token}"

# The Vault stand-in holds the same settings under secret/renbenor.
export VAULT_SECRETS_FILE="$STATE/vault-secrets.json"
cat > "$VAULT_SECRETS_FILE" <<JSON
{"secret/renbenor": {"DB_CONNECTION_STRING": "$DB_CONNECTION_STRING", "RABBITMQ_HOST": "$RABBITMQ_HOST",
 "RABBITMQ_PORT": "$RABBITMQ_PORT", "RABBITMQ_USER": "$RABBITMQ_USER", "RABBITMQ_PASSWORD": "$RABBITMQ_PASSWORD"}}
JSON
up 8200 || { setsid nohup node "$ROOT/stubs/vault.js" >"$STATE/vault.log" 2>&1 </dev/null & }
wait_for 10000
wait_for 8200

exec "$@"
