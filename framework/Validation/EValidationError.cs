namespace BribeVik.Framework.Validation;

/// <summary>
/// 校验错误
/// </summary>
public class EValidationError
{
    /// <summary>错误信息</summary>
    public string Message { get; set; }
}
