/*
 * Drives the running program over HTTP for the test classes, which import these helpers
 * statically. Send posts one request and returns the status and parsed JSON. Call adds the 200
 * check and unwraps the operation's result. SignIn builds the hashed handshake and keeps the
 * token, LogOn binds that token to a unit with the seed password, and Unit reads the bound unit
 * back.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace SelvaRia.PublicSafety.MobileResponder.Tests;

/// <summary>
/// Talks to the running program: POST /Service/Operation with a body wrapped by parameter name.
/// </summary>
static class Api
{
    /// <summary>
    /// One client serves every test; the port comes from PORT and falls back to 8080.
    /// </summary>
    static readonly HttpClient Http = new() { BaseAddress = new Uri($"http://127.0.0.1:{Environment.GetEnvironmentVariable("PORT") ?? "8080"}/") };

    /// <summary>The application key and version in src/Web.config.</summary>
    const string Key = "troque-esta-chave", Version = "2.1";

    public static async Task<(int Status, JsonNode Body)> Send(string path, object body, string token = null, HttpContent content = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = content ?? JsonContent.Create(body) };
        if (token != null)
        {
            request.Headers.Add("Token", token);
        }
        using var response = await Http.SendAsync(request);
        // The content type is checked before the status, so error replies must be JSON too; an
        // empty or non-JSON body makes Parse throw.
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        return ((int)response.StatusCode, JsonNode.Parse(await response.Content.ReadAsStringAsync()));
    }

    /// <summary>The operation's result, which must come with a 200.</summary>
    public static async Task<JsonNode> Call(string path, object body, string token = null, HttpContent content = null)
    {
        var (status, reply) = await Send(path, body, token, content);
        Assert.True(status == 200, $"{path}: {status} {reply}");
        // The reply wraps the result under the operation name plus Result, so
        // Security/Authenticate yields AuthenticateResult.
        return reply[path.Split('/')[1] + "Result"];
    }

    public static object SignInBody(string versionId = Version, string hash = null)
    {
        string nonce = Guid.NewGuid().ToString();
        // Uppercase hex SHA-256 over the application, the version, a fresh nonce and the key, so a
        // matching hash is built for any versionId passed; a hash given by the caller replaces it.
        hash ??= Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("MobileResponder" + versionId + nonce + Key)));
        return new { application = "MobileResponder", versionId, nonce, hash };
    }

    public static async Task<string> SignIn() => (string)(await Call("Security/Authenticate", SignInBody()))["Data"]["Token"];

    public static object LogonBody(string user, string unit, string password = "1234") =>
        new { imei = "35693803564380", username = user, password, unitId = unit, phone = "11999990000" };

    /// <summary>A new session with the seed user logged on the unit.</summary>
    public static async Task<string> LogOn(string user, string unit)
    {
        string token = await SignIn();
        Assert.Equal(0, (int)(await Call("Credentials/Logon", LogonBody(user, unit), token))["ResultCode"]);
        return token;
    }

    public static async Task<JsonNode> Unit(string token) => (await Call("Units/GetUnit", new { }, token))["Data"];
}
