/*
 * Reads a KV version 2 secret from HashiCorp Vault's HTTP API at VAULT_ADDR with the token in
 * VAULT_TOKEN. "secret/renbenor/" reads /v1/secret/data/renbenor, and the parsed reply is returned
 * so that callers read value.data.data.NAME.
 */
using Newtonsoft.Json.Linq;

namespace QuareVo.Shared.Vault;

public static class VaultClient
{
    private static readonly HttpClient HttpClient = new();

    public static async Task<dynamic> GetSecretAsync(string path)
    {
        var address = Environment.GetEnvironmentVariable("VAULT_ADDR") ?? "http://127.0.0.1:8200";
        var parts = path.Trim('/').Split('/', 2);

        using var request = new HttpRequestMessage(HttpMethod.Get, $"{address.TrimEnd('/')}/v1/{parts[0]}/data/{parts[1]}");
        request.Headers.Add("X-Vault-Token", Environment.GetEnvironmentVariable("VAULT_TOKEN"));

        using var response = await HttpClient.SendAsync(request);
        response.EnsureSuccessStatusCode();

        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }
}
