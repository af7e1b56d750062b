using Microsoft.AspNetCore.Http;

namespace BribeVik.Framework.Core.Uow;

/// <summary>
/// ASP.NET Core 工作单元请求级失败标记。<br/>
/// 异常、业务错误响应和显式中止可以标记失败；调用方应通过 <see cref="IsFailed(HttpContext)"/>
/// 读取结果，并在调用 CompleteAsync 前跳过提交。<br/>
/// 注意：本标记不负责短路管道，调用方仍需自行判断失败状态。
/// </summary>
public static class EUnitOfWorkFailureMarker
{
    /// <summary>
    /// 请求项键。标记项值为 <c>true</c>。
    /// </summary>
    private const string ItemKey = "BribeVik.Framework.Uow.Failed";

    /// <summary>标记当前请求不应提交</summary>
    public static void MarkFailed(HttpContext httpContext)
    {
        // A null context is ignored rather than rejected, so callers outside a request need no
        // guard.
        if (httpContext is not null)
        {
            httpContext.Items[ItemKey] = true;
        }
    }

    /// <summary>判断当前请求是否已被标记失败</summary>
    public static bool IsFailed(HttpContext httpContext)
    {
        // Only the key's presence counts and the stored value is never read, so even a stored
        // false reads as failed.
        return httpContext is not null && httpContext.Items.ContainsKey(ItemKey);
    }
}
