namespace BribeVik.Framework.Domain.Uow;

/// <summary>
/// 工作单元管理器
/// </summary>
public interface IUnitOfWorkManager
{
    /// <summary>开始工作单元；未调用 CompleteAsync 即释放时回滚</summary>
    IUnitOfWorkCompleteHandle Begin(UnitOfWorkOptions options);
}
