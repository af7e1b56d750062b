namespace BribeVik.Framework.Dependency;

/// <summary>
/// 通过 <see cref="IocManager"/> 解析服务的快捷入口
/// </summary>
public static class Instance<T>
{
    /// <summary>每次读取都从当前宿主解析；未注册时抛出异常</summary>
    public static T Value => IocManager.Instance.Resolve<T>();
}
