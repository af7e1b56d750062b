/*
 * Registers the kernel's mail sender, unit-of-work manager and background job queue when module
 * start-up pre-initializes it.
 */
using BribeVik.Framework.Background;
using BribeVik.Framework.Dependency;
using BribeVik.Framework.Domain.Uow;
using BribeVik.Framework.Modules;
using BribeVik.Framework.Net.Mail;

namespace BribeVik.Framework;

/// <summary>
/// BribeVik 框架内核模块：注册内核自身的服务
/// </summary>
public class EKernelModule : EModule
{
    /// <summary>模块预初始化</summary>
    public override void PreInitialize()
    {
        // Transient: each resolve gets a new sender, which reads mail settings when it sends.
        IocManager.Register<IEmailSender, SmtpEmailSender>(DependencyLifeStyle.Transient);
        // One manager for the process; it keeps no state between Begin calls.
        IocManager.Register<IUnitOfWorkManager, UnitOfWorkManager>(DependencyLifeStyle.Singleton);
        // 单例：入队与执行必须是同一个队列
        IocManager.Register<IBackgroundJobManager, BackgroundJobManager>(DependencyLifeStyle.Singleton);
    }
}
