/*
 * Stand-in for HashiCorp Vault, which can't be had here: it serves only the KV version 2 read that
 * VaultClient makes, GET /v1/{mount}/data/{path}, on 127.0.0.1:VAULT_PORT (8200). The secrets come
 * from the JSON file named by VAULT_SECRETS_FILE, keyed "mount/path", e.g.
 * {"secret/renbenor": {"DB_CONNECTION_STRING": "..."}}. A request without the X-Vault-Token that
 * equals VAULT_TOKEN gets 403, an unknown secret 404.
 */
const http = require('http');
const fs = require('fs');

const token = process.env.VAULT_TOKEN || '';
const port = Number(process.env.VAULT_PORT || 8200);

http.createServer((req, res) => {
  const send = (status, body) => {
    res.writeHead(status, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify(body));
  };
  const match = req.method === 'GET' && /^\/v1\/([^/]+)\/data\/(.+?)\/?$/.exec(req.url.split('?')[0]);
  if (!match) return send(404, { errors: [] });
  if (!token || req.headers['x-vault-token'] !== token) return send(403, { errors: ['permission denied'] });
  const secrets = JSON.parse(fs.readFileSync(process.env.VAULT_SECRETS_FILE, 'utf8'));
  const data = secrets[`${match[1]}/${match[2]}`];
  if (!data) return send(404, { errors: [] });
  send(200, { data: { data, metadata: { version: 1 } } });
}).listen(port, '127.0.0.1');
