namespace BribeVik.Framework.Authorization;

/// <summary>
/// 标注的控制器或操作需要认证（全局允许匿名时生效）
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public class EAuthorizeAttribute : Attribute
{
}
