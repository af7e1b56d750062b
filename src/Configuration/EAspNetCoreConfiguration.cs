namespace BribeVik.Framework.Core.Configuration;

/// <summary>
/// ASP.NET Core 模块配置（单例）
/// </summary>
public class EAspNetCoreConfiguration : IEAspNetCoreConfiguration
{
}
