/*
 * Checks that app services become routable controllers under their route groups, and that Swagger
 * builds one document per group with schema ids that do not collide.
 */
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Core.Tests;

public class RoutingTests
{
    [Fact]
    public async Task AppServicesBecomeControllersUnderTheirRoutePrefix()
    {
        var logs = new ListLoggerProvider();
        await using var app = await TestApp.StartAsync(logs: logs);

        // A JSON string body binds to the action's input, and the reply is the plain text
        // returned.
        Assert.Equal((200, "你好，张三"), await app.PostAsync("pub/Order/Hello", "\"张三\""));
        // Services in other groups answer under their own prefixes.
        Assert.Equal((200, "done"), await app.PostAsync("task/Cleanup/Run"));
        Assert.Equal(200, (await app.PostAsync("api/Sample/Echo", "{\"name\":\"n\"}")).Status);
        // the handwritten controller on api/Blog wins; the auto one is dropped with a warning
        Assert.Equal(200, (await app.PostAsync("api/Blog/Publish")).Status);
        Assert.Equal(404, (await app.PostAsync("api/Blog/Draft")).Status);
        // The warning names the dropped service by its full type name.
        Assert.Contains(logs.Entries, e => e.Level == LogLevel.Warning && e.Message.Contains(typeof(BlogAppService).FullName!));
    }

    [Fact]
    public async Task SwaggerHasOneDocumentPerRouteGroupWithClashFreeSchemaIds()
    {
        await using var app = await TestApp.StartAsync();

        var api = await app.GetAsync("swagger/api/swagger.json");
        Assert.Contains("\"/api/Health/CheckHealth\"", api);
        // The misspelled alias route answers requests but is kept out of the document.
        Assert.DoesNotContain("CheckHeath", api);
        Assert.Contains("\"/api/Sample/Echo\"", api);
        // Each document holds only its own group's paths.
        Assert.DoesNotContain("/pub/", api);
        // Same-named types from different assemblies get different prefixes.
        Assert.Contains("\"Framework_CheckHealthResponseType\"", api);
        Assert.Contains("\"Tests_CheckHealthResponseType\"", api);
        // same short name within one assembly, and clashing generic arguments and definitions
        Assert.Contains("\"BribeVik_Framework_Core_Tests_BribeVik_Framework_Core_Tests_ClashResponseType_Detail\"", api);
        Assert.Contains("\"BribeVik_Framework_Core_Tests_BribeVik_Framework_Core_Tests_TaskServices_Detail\"", api);
        // Ids for generic types combine the argument's id with the definition's, so tuples over
        // the two CheckHealthResponseType types stay distinct.
        Assert.Contains("\"Framework_CheckHealthResponseTypeCoreLib_Tuple\"", api);
        Assert.Contains("\"Tests_CheckHealthResponseTypeCoreLib_Tuple\"", api);
        Assert.Contains("\"Tests_CheckHealthResponseTypeTests_Tuple\"", api);
        // The other groups are served as separate documents.
        Assert.Contains("\"/pub/Order/Hello\"", await app.GetAsync("swagger/pub/swagger.json"));
        Assert.Contains("\"/task/Cleanup/Run\"", await app.GetAsync("swagger/task/swagger.json"));
    }
}
