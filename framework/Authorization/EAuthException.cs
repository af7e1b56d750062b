/*
 * Exception for a missing or rejected token, built from a message only.
 */
namespace BribeVik.Framework.Authorization;

/// <summary>
/// 认证异常：令牌缺失或无效
/// </summary>
public class EAuthException : EException
{
    public EAuthException(string message) : base(message)
    {
    }
}
