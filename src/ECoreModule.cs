/*
 * Core module that depends on the kernel module and, during pre-initialization, registers the
 * ASP.NET Core configuration as a single shared instance.
 */
using BribeVik.Framework.Core.Configuration;
using BribeVik.Framework.Dependency;
using BribeVik.Framework.Modules;

namespace BribeVik.Framework.Core;

/// <summary>
/// BribeVik 框架核心模块
/// </summary>
[DependsOn(typeof(EKernelModule))]
public class ECoreModule : EModule
{
    /// <summary>模块预初始化</summary>
    public override void PreInitialize()
    {
        IocManager.Register<IEAspNetCoreConfiguration, EAspNetCoreConfiguration>(DependencyLifeStyle.Singleton);
    }
}
