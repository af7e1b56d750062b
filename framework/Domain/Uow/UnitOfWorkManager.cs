/*
 * Each Begin opens an ambient transaction scope that flows across awaits. The work commits only if
 * CompleteAsync runs before Dispose; disposing without it rolls the transaction back.
 */
using System.Transactions;

namespace BribeVik.Framework.Domain.Uow;

/// <summary>
/// 以 <see cref="TransactionScope"/>（异步流动）实现的工作单元管理器
/// </summary>
public class UnitOfWorkManager : IUnitOfWorkManager
{
    public IUnitOfWorkCompleteHandle Begin(UnitOfWorkOptions options)
    {
        return new TransactionScopeUnitOfWork();
    }

    private sealed class TransactionScopeUnitOfWork : IUnitOfWorkCompleteHandle
    {
        /// <summary>
        /// Required joins an enclosing ambient transaction if one exists and otherwise starts a new
        /// one.
        /// </summary>
        private readonly TransactionScope _scope = new(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);

        public Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            // A cancelled token throws before Complete, so the later Dispose rolls back.
            cancellationToken.ThrowIfCancellationRequested();
            _scope.Complete();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
