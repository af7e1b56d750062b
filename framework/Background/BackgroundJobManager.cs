/*
 * Runs queued asynchronous jobs one at a time on a single reader loop. Enqueue writes into an
 * unbounded channel, and RunUntilShutdownAsync drains it until the stopping token fires, so jobs
 * enqueued before the loop starts wait in the channel.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Background;

/// <summary>
/// 进程内后台任务队列：任务依次执行，单个任务失败只记日志
/// </summary>
public class BackgroundJobManager : IBackgroundJobManager
{
    private readonly Channel<Func<CancellationToken, Task>> _jobs = Channel.CreateUnbounded<Func<CancellationToken, Task>>();
    private readonly ILogger<BackgroundJobManager> _logger;

    public BackgroundJobManager(ILogger<BackgroundJobManager> logger)
    {
        _logger = logger;
    }

    public void Enqueue(Func<CancellationToken, Task> job)
    {
        // On an unbounded channel TryWrite fails only once the writer is completed, and the
        // private channel is never completed here, so jobs are not dropped.
        _jobs.Writer.TryWrite(job);
    }

    public async Task RunUntilShutdownAsync(CancellationToken stoppingToken)
    {
        try
        {
            await foreach (var job in _jobs.Reader.ReadAllAsync(stoppingToken))
            {
                try
                {
                    await job(stoppingToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !stoppingToken.IsCancellationRequested)
                {
                    // A cancellation during shutdown is left to the outer catch; any other
                    // exception, including a cancellation the job raised while the host keeps
                    // running, is logged and the loop continues.
                    _logger.LogError(ex, "后台任务执行失败");
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            // 宿主停止：正常结束
        }
    }
}
