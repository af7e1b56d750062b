namespace BribeVik.Framework;

/// <summary>
/// BribeVik 框架异常基类
/// </summary>
public class EException : Exception
{
    public EException(string message) : base(message)
    {
    }
}
