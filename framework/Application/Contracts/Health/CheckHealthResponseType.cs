using BribeVik.Framework.Application.Contracts.Base;

namespace BribeVik.Framework.Application.Contracts.Health;

/// <summary>健康检查响应</summary>
public class CheckHealthResponseType : EBaseResponseType
{
}
