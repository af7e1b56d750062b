namespace BribeVik.Framework.Background;

/// <summary>
/// 后台任务管理器
/// </summary>
public interface IBackgroundJobManager
{
    /// <summary>任务入队</summary>
    void Enqueue(Func<CancellationToken, Task> job);

    /// <summary>依次执行队列中的任务，直到令牌触发后返回</summary>
    Task RunUntilShutdownAsync(CancellationToken stoppingToken);
}
