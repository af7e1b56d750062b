namespace BribeVik.Framework.Dependency;

/// <summary>
/// 标记接口：实现类型按瞬时生命周期使用
/// </summary>
public interface ITransientDependency
{
}
