namespace BribeVik.Framework.Authorization;

/// <summary>
/// 标注的控制器或操作允许匿名访问
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public class EAllowAnonymousAttribute : Attribute
{
}
