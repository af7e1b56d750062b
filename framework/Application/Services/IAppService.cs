namespace BribeVik.Framework.Application.Services;

/// <summary>
/// 应用服务标记接口：非 MVC 控制器的实现类自动生成 api/[controller]/[action] 端点
/// </summary>
public interface IAppService
{
}
