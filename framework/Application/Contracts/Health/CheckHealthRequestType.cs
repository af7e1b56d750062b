using BribeVik.Framework.Application.Contracts.Base;

namespace BribeVik.Framework.Application.Contracts.Health;

/// <summary>健康检查请求</summary>
public class CheckHealthRequestType : EBaseRequestType
{
}
