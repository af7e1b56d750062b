namespace BribeVik.Framework.Domain.Uow;

/// <summary>
/// 工作单元句柄：CompleteAsync 提交，未提交即释放则回滚
/// </summary>
public interface IUnitOfWorkCompleteHandle : IDisposable
{
    /// <summary>提交工作单元</summary>
    Task CompleteAsync(CancellationToken cancellationToken = default);
}
