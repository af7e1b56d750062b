namespace BribeVik.Framework.Application.Contracts.Base;

/// <summary>
/// 响应报文基类
/// </summary>
public class EBaseResponseType
{
    /// <summary>是否成功</summary>
    public bool IsSuccess { get; set; }

    /// <summary>返回码</summary>
    public string ReturnCode { get; set; }

    /// <summary>返回信息</summary>
    public string ReturnMsg { get; set; }
}
