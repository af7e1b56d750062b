/*
 * End-to-end tests that post JSON to a test host and check the request pipeline. They cover token
 * checks against the anonymous setting, exceptions turned into JSON replies, logs and alert mail,
 * request validation, and the per-request unit of work. Each test starts its own host with its own
 * configuration overrides, so settings do not carry over between tests. Replies are compared as
 * status plus exact body text, which pins field names, casing and order.
 */
using System.Net;
using System.Transactions;
using BribeVik.Framework.Core.Uow;
using Microsoft.Extensions.Logging;
using MimeKit;

namespace BribeVik.Framework.Core.Tests;

public class RequestPipelineTests
{
    /// <summary>
    /// Exact body of a plain success reply; returnMsg is written as null rather than left out.
    /// </summary>
    private const string Ok = "{\"isSuccess\":true,\"returnCode\":\"200\",\"returnMsg\":null}";
    /// <summary>
    /// Turns off global anonymous access, so every action that is not explicitly exempt needs a
    /// token.
    /// </summary>
    private static readonly Dictionary<string, string> TokenRequired = new() { ["Authorization:AllowAnonymous"] = "false" };

    [Fact]
    public async Task HealthCheckAnswersWithoutATokenOnBothRoutes()
    {
        await using var app = await TestApp.StartAsync(TokenRequired);

        // Both the correctly spelled and the misspelled route must answer without a token, even
        // though anonymous access is off.
        Assert.Equal((200, Ok), await app.PostAsync("api/Health/CheckHealth"));
        Assert.Equal((200, Ok), await app.PostAsync("api/Heath/CheckHeath"));
    }

    [Fact]
    public async Task EveryActionNeedsAValidTokenUnlessAnonymousIsAllowed()
    {
        await using var app = await TestApp.StartAsync(TokenRequired);
        const string request = "{\"name\":\"n\"}";

        // With the prefix the call passes. The failing calls below send raw tokens, so they fail
        // on the token itself, not on the prefix.
        Assert.Equal((200, Ok), await app.PostAsync("api/Sample/Echo", request, "Bearer " + TestApp.Token()));
        var (status, body) = await app.PostAsync("api/Sample/Echo", request);
        Assert.Equal(401, status);
        // A missing token gives HTTP 401 and the same code in the body's returnCode.
        Assert.Contains("\"returnCode\":\"401\"", body);
        // The token expired five minutes ago; with zero clock skew it is already rejected.
        Assert.Equal(401, (await app.PostAsync("api/Sample/Echo", request, TestApp.Token(expiresInMinutes: -5))).Status);
        // Signed with a different key, so the signature check fails.
        Assert.Equal(401, (await app.PostAsync("api/Sample/Echo", request, TestApp.Token(secretKey: "another-secret-key-0123456789-abcdefgh"))).Status);
        // Not a parsable JWT at all.
        Assert.Equal(401, (await app.PostAsync("api/Sample/Echo", request, "not.a.token")).Status);
    }

    [Fact]
    public async Task WithAnonymousAllowedOnlyEAuthorizeNeedsAToken()
    {
        await using var app = await TestApp.StartAsync();

        // With default settings Echo passes without a token, while Secure still demands one.
        Assert.Equal(200, (await app.PostAsync("api/Sample/Echo", "{\"name\":\"n\"}")).Status);
        Assert.Equal(401, (await app.PostAsync("api/Sample/Secure")).Status);
        Assert.Equal(200, (await app.PostAsync("api/Sample/Secure", token: TestApp.Token())).Status);
    }

    /// <summary>
    /// Business errors reply 201 and auth errors 401, each with its own message. Any other
    /// exception replies 500 with a fixed generic message that hides the original. Business and
    /// auth failures log as warnings, others as errors.
    /// </summary>
    [Theory]
    [InlineData("biz", 201, "库存不足", LogLevel.Warning)]
    [InlineData("auth", 401, "令牌已吊销", LogLevel.Warning)]
    [InlineData("other", 500, "系统繁忙/系统异常，请稍后重试或联系管理员", LogLevel.Error)]
    public async Task ExceptionsBecomeJsonRepliesAndAreLogged(string kind, int status, string message, LogLevel level)
    {
        var logs = new ListLoggerProvider();
        await using var app = await TestApp.StartAsync(logs: logs);

        var reply = await app.PostAsync("api/Sample/Fail", $"{{\"kind\":\"{kind}\"}}");

        Assert.Equal((status, $"{{\"isSuccess\":false,\"returnCode\":\"{status}\",\"returnMsg\":\"{message}\"}}"), reply);
        // Entries must appear under the exception filter's category.
        Assert.Contains(logs.Entries, e => e.Category == "BribeVik.Framework.EExceptionFilter" && e.Level == level);
    }

    [Fact]
    public async Task ExceptionMailFiltersLevelsMasksTheBodyAndIsSentOncePerWindow()
    {
        // An in-process SMTP server on a random loopback port receives the alert mail.
        using var smtp = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();
        // Mail only Error-level exceptions to one recipient, with host and port pointed at the
        // local server.
        await using var app = await TestApp.StartAsync(new()
        {
            ["Exception:IsMail"] = "true",
            ["Exception:MailLevels"] = "Error",
            ["Exception:MailTo"] = "ops@test.local",
            ["AppInfo:AppCode"] = "app1",
            ["Mail:Host"] = "127.0.0.1",
            ["Mail:Port"] = smtp.Configuration.Port.ToString(),
            ["Mail:From"] = "alert@test.local",
        });

        // A business failure logs as a warning, so with MailLevels set to Error it sends no mail.
        await app.PostAsync("api/Sample/Fail", "{\"kind\":\"biz\"}");
        // An unexpected error with a password field and a token; this is the one mail expected.
        await app.PostAsync("api/Sample/Fail", "{\"kind\":\"other\",\"password\":\"p@ss\"}", "Bearer " + TestApp.Token());
        // Mail arrives asynchronously, so the test polls up to 100 times 50 ms, 5 s in all.
        for (var i = 0; i < 100 && smtp.ReceivedEmailCount == 0; i++)
        {
            await Task.Delay(50);
        }
        // the same exception again within 5 s is not mailed
        await app.PostAsync("api/Sample/Fail", "{\"kind\":\"other\"}");
        // Gives a second mail time to arrive if one were sent, so the single-mail check below
        // means something.
        await Task.Delay(500);

        // Exactly one mail in total: the warning was filtered out and the repeated error was
        // suppressed.
        var mail = MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Assert.Single(smtp.ReceivedEmail).Data)));
        Assert.Equal("ops@test.local", mail.To.ToString());
        Assert.Contains("应用编码：app1", mail.Subject);
        Assert.Contains("级别：Error", mail.Subject);
        // The password value is masked as *** in the HTML-encoded request body, and the raw value
        // appears nowhere.
        Assert.Contains("&quot;password&quot;:&quot;***&quot;", mail.HtmlBody);
        Assert.DoesNotContain("p@ss", mail.HtmlBody);
        // Checked after HTML decoding, since text in the body is entity-encoded, as the quote
        // assertion above shows.
        Assert.Contains("用户1", WebUtility.HtmlDecode(mail.HtmlBody));
        Assert.Contains("内部细节", mail.HtmlBody);
    }

    [Fact]
    public async Task InvalidRequestsGet400WithEveryErrorUnlessValidationIsOff()
    {
        await using (var app = await TestApp.StartAsync())
        {
            // Missing name and negative age: both errors are returned, not just the first.
            var (status, body) = await app.PostAsync("api/Sample/Echo", "{\"age\":-1}");

            Assert.Equal(400, status);
            // Both messages appear in this order inside the errors array.
            Assert.Contains("\"errors\":[{\"message\":\"姓名不能为空\"},{\"message\":\"年龄不能为负数\"}]", body);
        }

        await using (var app = await TestApp.StartAsync(new() { ["Validation:Enable"] = "false" }))
        {
            // With validation switched off, the same invalid request reaches the action and
            // succeeds.
            Assert.Equal((200, Ok), await app.PostAsync("api/Sample/Echo", "{\"age\":-1}"));
        }
    }

    /// <summary>
    /// The unit commits only when the action succeeds. A business failure, a 409 status or an
    /// exception all roll it back.
    /// </summary>
    [Theory]
    [InlineData("{}", TransactionStatus.Committed)]
    [InlineData("{\"succeed\":false}", TransactionStatus.Aborted)]
    [InlineData("{\"status\":409}", TransactionStatus.Aborted)]
    [InlineData("{\"throw\":true}", TransactionStatus.Aborted)]
    public async Task EachRequestRunsInOneUnitThatCommitsOnlyOnSuccess(string request, TransactionStatus expected)
    {
        await using var app = await TestApp.StartAsync();
        // UowOutcome is static, so it is replaced before the request to avoid reading a result
        // left by another test.
        SampleAppService.UowOutcome = new();

        await app.PostAsync("api/Sample/Uow", request);

        // The wait is bounded, so a missing outcome fails the test instead of hanging it.
        Assert.Equal(expected, await SampleAppService.UowOutcome.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task TheOptionsFilterCanLeaveARequestWithoutAUnit()
    {
        // A filter that rejects every request means no unit is started.
        await using var app = await TestApp.StartAsync(unitOfWork: options => options.Filter = _ => false);
        SampleAppService.UowOutcome = new();

        await app.PostAsync("api/Sample/Uow");

        // A null outcome is expected when no unit wraps the request.
        Assert.Null(await SampleAppService.UowOutcome.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task HandwrittenControllersGetTheSameFilters()
    {
        await using var app = await TestApp.StartAsync(TokenRequired);
        var token = TestApp.Token();

        // A handwritten controller on its own route passes through the same auth and result
        // handling.
        Assert.Equal((200, "handwritten"), await app.PostAsync("api/Blog/Publish", "{}", token));
        Assert.Equal(401, (await app.PostAsync("api/Blog/Publish")).Status);
        // A business exception from the handwritten controller becomes the same 201 JSON reply as
        // one from a generated service.
        Assert.Equal((201, "{\"isSuccess\":false,\"returnCode\":\"201\",\"returnMsg\":\"已发布\"}"),
            await app.PostAsync("api/Blog/Publish", "{\"kind\":\"biz\"}", token));
    }
}
