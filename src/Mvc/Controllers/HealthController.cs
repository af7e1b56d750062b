/*
 * Anonymous POST health probe that always returns a successful response. A second, legacy
 * misspelled route delegates to it and is hidden from API explorer.
 */
using System.Threading.Tasks;
using BribeVik.Framework.Application.Contracts;
using BribeVik.Framework.Application.Contracts.Health;
using BribeVik.Framework.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BribeVik.Framework.Core.Mvc.Controllers;

[ApiController]
[EAllowAnonymous]
public class HealthController : ControllerBase
{
    [HttpPost]
    // 正确拼写路由（api/Health/CheckHealth）；旧拼写 CheckHeath 保留作兼容别名但从 Swagger 隐藏。
    [Route($"api/Health/{nameof(CheckHealth)}")]
    public Task<CheckHealthResponseType> CheckHealth(CheckHealthRequestType request)
    {
        // The request is never read, so any body, including an empty one, yields the same result.
        var response = new CheckHealthResponseType();
        response.BizResult(true);
        return Task.FromResult(response);
    }

    // 兼容旧拼写路由（api/Heath/CheckHeath）：仅为兼容历史健康探针保留，不参与 Swagger 文档，请改用 api/Health/CheckHealth。
    [HttpPost]
    [Route($"api/Heath/{nameof(CheckHeath)}")]
    [ApiExplorerSettings(IgnoreApi = true)]
    [Obsolete("旧拼写路由，仅为兼容历史健康探针保留；请改用 api/Health/CheckHealth。")]
    public Task<CheckHealthResponseType> CheckHeath(CheckHealthRequestType request)
    {
        // The legacy route returns exactly what the main route returns.
        return CheckHealth(request);
    }
}
