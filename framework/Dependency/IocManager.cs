/*
 * One shared manager both registers and resolves services. Register adds descriptors to the host's
 * service collection during module start-up, and Resolve reads from the root provider handed over
 * after the host is built. Registration therefore has to happen before the build and resolution
 * after UseECore.
 */
using Microsoft.Extensions.DependencyInjection;

namespace BribeVik.Framework.Dependency;

/// <summary>
/// 进程内唯一的依赖管理器：注册写入宿主的 <see cref="IServiceCollection"/>，
/// 解析取自宿主交来的根 <see cref="IServiceProvider"/>。
/// </summary>
public class IocManager
{
    /// <summary>进程内唯一实例</summary>
    public static IocManager Instance { get; } = new();

    /// <summary>宿主的服务集合（模块启动时交入）</summary>
    public IServiceCollection Services { get; set; }

    /// <summary>宿主的根服务提供程序（宿主构建完成后交入）</summary>
    public IServiceProvider ServiceProvider { get; set; }

    /// <summary>注册服务</summary>
    public void Register<TType, TImpl>(DependencyLifeStyle lifeStyle = DependencyLifeStyle.Singleton)
        where TType : class
        where TImpl : class, TType
    {
        // Any life style other than Singleton maps to Transient; a scoped lifetime cannot be
        // chosen here.
        var lifetime = lifeStyle == DependencyLifeStyle.Singleton ? ServiceLifetime.Singleton : ServiceLifetime.Transient;
        Services.Add(new ServiceDescriptor(typeof(TType), typeof(TImpl), lifetime));
    }

    /// <summary>解析服务；未注册时抛出异常</summary>
    public T Resolve<T>()
    {
        if (ServiceProvider is null)
        {
            // Checked first so a call made too early gets a clear message instead of a null
            // reference.
            throw new EException("IocManager 尚未获得服务提供程序，请先调用 UseECore()");
        }

        // GetRequiredService throws when T has no registration.
        return ServiceProvider.GetRequiredService<T>();
    }
}
