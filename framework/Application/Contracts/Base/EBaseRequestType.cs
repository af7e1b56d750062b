namespace BribeVik.Framework.Application.Contracts.Base;

/// <summary>
/// 请求报文基类
/// </summary>
public class EBaseRequestType
{
}
