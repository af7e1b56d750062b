using BribeVik.Framework.Application.Contracts.Base;

namespace BribeVik.Framework.Validation;

/// <summary>
/// 校验失败响应：附带全部校验错误
/// </summary>
public class EValidationResponseType : EBaseResponseType
{
    /// <summary>校验错误</summary>
    public List<EValidationError> Errors { get; set; }
}
