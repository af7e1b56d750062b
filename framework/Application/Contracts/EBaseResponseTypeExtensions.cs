/*
 * Marks any response as a business success or failure in place and returns the same object, so a
 * handler can build and mark it in one expression.
 */
using BribeVik.Framework.Application.Contracts.Base;

namespace BribeVik.Framework.Application.Contracts;

/// <summary>
/// 响应报文扩展
/// </summary>
public static class EBaseResponseTypeExtensions
{
    /// <summary>设置业务结果：成功返回码 "200"，业务失败返回码 "201"</summary>
    public static T BizResult<T>(this T response, bool isSuccess) where T : EBaseResponseType
    {
        response.IsSuccess = isSuccess;
        // ReturnMsg is left as the caller set it.
        response.ReturnCode = isSuccess ? "200" : "201";
        return response;
    }
}
