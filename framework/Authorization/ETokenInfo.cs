namespace BribeVik.Framework.Authorization;

/// <summary>
/// 令牌载荷
/// </summary>
public class ETokenInfo
{
}
