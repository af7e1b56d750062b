/*
 * Exception carrying only a message, raised for business rule failures.
 */
namespace BribeVik.Framework;

/// <summary>
/// 业务异常：其消息会原样返回给调用方
/// </summary>
public class EBizException : EException
{
    public EBizException(string message) : base(message)
    {
    }
}
