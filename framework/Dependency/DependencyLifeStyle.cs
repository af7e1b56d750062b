namespace BribeVik.Framework.Dependency;

/// <summary>
/// 依赖注册的生命周期
/// </summary>
public enum DependencyLifeStyle
{
    /// <summary>单例</summary>
    Singleton,

    /// <summary>瞬时</summary>
    Transient
}
