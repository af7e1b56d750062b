/*
 * Checks HMAC-SHA256 JWTs signed with the configured secret key and maps their payload into a type
 * the caller picks. Separately, it reads a payload as JSON text without any check. Both methods
 * accept a token with or without a leading "Bearer " prefix. ValidateToken falls back to the
 * configured request header of the current request when given null, and reports every token
 * failure as EAuthException.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using System.Text.Json;
using BribeVik.Framework.Config;
using BribeVik.Framework.Dependency;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;

namespace BribeVik.Framework.Authorization.Jwt;

/// <summary>
/// JWT 令牌帮助类（HMAC-SHA256，密钥为 Authorization:SecretKey）
/// </summary>
public static class JwtHelper
{
    private const string BearerPrefix = "Bearer ";

    /// <summary>
    /// 校验令牌并返回其载荷。令牌为 null 时从当前请求的认证请求头读取。
    /// 令牌缺失、签名不符或已过期时抛出 <see cref="EAuthException"/>。
    /// </summary>
    public static T ValidateToken<T>(string token)
    {
        // Only null triggers the header fallback; an empty string does not. A missing header or no
        // current request leaves an empty or null value, which the check below rejects.
        token = StripBearer(token ?? Instance<IHttpContextAccessor>.Value.HttpContext?.Request.Headers[EAppSetting.Authorization_AuthName].ToString());
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new EAuthException("未登录：缺少认证令牌");
        }

        // Issuer and audience are not checked. Expiry is checked with zero clock skew, so a token
        // fails as soon as its exp passes. Only HS256 is accepted.
        var parameters = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.Zero,
            ValidAlgorithms = [SecurityAlgorithms.HmacSha256],
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(EAppSetting.Authorization_SecretKey)),
        };

        try
        {
            new JwtSecurityTokenHandler().ValidateToken(token, parameters, out var validated);
            // The payload is written back to JSON and deserialized into T, so T's property names
            // must match the claim names as System.Text.Json matches them, case-sensitive by
            // default.
            return JsonSerializer.Deserialize<T>(((JwtSecurityToken)validated).Payload.SerializeToJson());
        }
        catch (Exception ex) when (ex is SecurityTokenException or ArgumentException)
        {
            // Only SecurityTokenException and ArgumentException, with their subtypes, are mapped
            // here; any other exception, such as a JSON error while building T, propagates
            // unchanged.
            throw new EAuthException("认证令牌无效或已过期，请重新登录");
        }
    }

    /// <summary>
    /// 解出令牌载荷的 JSON 文本供告警邮件展示，不校验签名，永不抛出（无法解析时返回简短说明）。
    /// </summary>
    public static string DecryptToken<T>(string token)
    {
        try
        {
            // ReadJwtToken only parses, so the text shown may come from an expired or wrongly
            // signed token.
            return new JwtSecurityTokenHandler().ReadJwtToken(StripBearer(token)).Payload.SerializeToJson();
        }
        catch (Exception)
        {
            // Any parse failure, including a null token, yields this fixed notice instead of an
            // exception.
            return "(令牌无法解析)";
        }
    }

    private static string StripBearer(string token)
    {
        // The prefix match ignores case and the rest is trimmed, e.g. "bearer  abc" gives "abc". A
        // string without the prefix, or null, is returned unchanged.
        return token is not null && token.StartsWith(BearerPrefix, StringComparison.OrdinalIgnoreCase)
            ? token[BearerPrefix.Length..].Trim()
            : token;
    }
}
