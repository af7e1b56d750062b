using BribeVik.Framework.Dependency;

namespace BribeVik.Framework.Modules;

/// <summary>
/// 模块基类
/// </summary>
public abstract class EModule
{
    /// <summary>依赖管理器（模块启动时设置）</summary>
    public IocManager IocManager { get; internal set; }

    /// <summary>模块预初始化</summary>
    public virtual void PreInitialize()
    {
    }
}
