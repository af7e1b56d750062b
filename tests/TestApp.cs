/*
 * Builds an in-memory web host wired up like a real app, plus helpers to call it and mint tokens.
 * StartAsync loads default settings and then the test's own settings, registers the framework and
 * this assembly's controllers, builds the pipeline in a fixed order and starts the host, including
 * its hosted services. PostAsync and GetAsync go through the TestServer client, so no socket is
 * opened. Token signs with the same key the host reads from Authorization:SecretKey, so its tokens
 * are accepted unless a test passes a different key or a past expiry.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using BribeVik.Framework.Core.Uow;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace BribeVik.Framework.Core.Tests;

/// <summary>A test host joined the way an app joins the module: AddECore, UseECore, UseUnitOfWork, UseSwagger, MapControllers.</summary>
public static class TestApp
{
    /// <summary>
    /// Used both as the default Authorization:SecretKey setting and as Token's default signing key,
    /// so the two must stay equal.
    /// </summary>
    public const string SecretKey = "tests-secret-key-0123456789-abcdefghij";

    public static async Task<WebApplication> StartAsync(Dictionary<string, string> settings = null, ListLoggerProvider logs = null,
        Action<UnitOfWorkMiddlewareOptions> unitOfWork = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Authorization:AllowAnonymous"] = "true",
            ["Authorization:AuthName"] = "Authorization",
            ["Authorization:SecretKey"] = SecretKey,
            ["Validation:Enable"] = "true",
        });
        // Added after the defaults, so a test's value wins for the same key; for example,
        // "Authorization:AllowAnonymous" = "false" replaces "true". A null dictionary adds
        // nothing.
        builder.Configuration.AddInMemoryCollection(settings ?? []);
        if (logs is not null)
        {
            builder.Logging.AddProvider(logs);
        }
        builder.Services.AddECore();
        // AddApplicationPart makes MVC scan this test assembly, which is where BlogController
        // lives.
        builder.Services.AddControllers().AddApplicationPart(typeof(TestApp).Assembly);

        var app = builder.Build();
        // Middleware runs in the order it is added, so the framework's middleware wraps the
        // unit-of-work middleware, Swagger and the controllers.
        app.UseECore();
        app.UseUnitOfWork(unitOfWork);
        app.UseSwagger();
        app.MapControllers();
        // Starting the host also starts its hosted services, such as the background job worker.
        await app.StartAsync();
        return app;
    }

    public static async Task<(int Status, string Body)> PostAsync(this WebApplication app, string path, string json = "{}", string token = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        if (token is not null)
        {
            // The token is sent as the whole header value, with no scheme prefix, under the same
            // header name as the Authorization:AuthName setting.
            request.Headers.TryAddWithoutValidation("Authorization", token);
        }
        using var response = await app.GetTestClient().SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        // JSON replies escape Chinese; written again unescaped so tests can compare the text
        return ((int)response.StatusCode, response.Content.Headers.ContentType?.MediaType == "application/json"
            ? JsonNode.Parse(body)!.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })
            : body);
    }

    /// <summary>
    /// GetStringAsync throws on a non-success status, so this helper only suits paths that are
    /// expected to succeed.
    /// </summary>
    public static Task<string> GetAsync(this WebApplication app, string path) => app.GetTestClient().GetStringAsync(path);

    public static string Token(int expiresInMinutes = 30, string secretKey = SecretKey)
    {
        var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secretKey)), SecurityAlgorithms.HmacSha256);
        // notBefore is set an hour back so the token is already valid; expiresInMinutes -5 gives a
        // token that expired five minutes ago.
        var token = new JwtSecurityToken(claims: [new Claim("sub", "用户1")], notBefore: DateTime.UtcNow.AddHours(-1),
            expires: DateTime.UtcNow.AddMinutes(expiresInMinutes), signingCredentials: credentials);
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
