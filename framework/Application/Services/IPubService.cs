namespace BribeVik.Framework.Application.Services;

/// <summary>
/// 公开服务标记接口：端点位于 pub/[controller]/[action]
/// </summary>
public interface IPubService : IAppService
{
}
