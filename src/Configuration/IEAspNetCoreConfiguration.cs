namespace BribeVik.Framework.Core.Configuration;

/// <summary>
/// ASP.NET Core 模块配置
/// </summary>
public interface IEAspNetCoreConfiguration
{
}
