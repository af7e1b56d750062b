namespace BribeVik.Framework.Domain.Uow;

/// <summary>
/// 工作单元选项
/// </summary>
public class UnitOfWorkOptions
{
}
