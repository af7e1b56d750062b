/*
 * Tests that the framework starts correctly in three ways. The first starts a full host through
 * TestApp and checks that the configuration service is a single shared object and that kernel
 * services are registered before configuration. The second runs EModuleStarter directly on a
 * three-module graph whose PreInitialize calls record the start order. The third checks that the
 * background job hosted service keeps running after a failing job and stops cleanly with the host.
 * RecordingModule.Started and IocManager.Instance are static, and the assembly turns off parallel
 * test runs, so two tests cannot touch them at once.
 */
using BribeVik.Framework.Background;
using BribeVik.Framework.Core.Configuration;
using BribeVik.Framework.Core.Host;
using BribeVik.Framework.Dependency;
using BribeVik.Framework.Domain.Uow;
using BribeVik.Framework.Modules;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Core.Tests;

public class StartTests
{
    [Fact]
    public async Task ModulesStartKernelFirstAndConfigurationIsOneSingleton()
    {
        // await using disposes the host when the test ends, even if an assert fails.
        await using var app = await TestApp.StartAsync();

        var configuration = app.Services.GetRequiredService<IEAspNetCoreConfiguration>();
        Assert.Same(configuration, app.Services.GetRequiredService<IEAspNetCoreConfiguration>());
        // The static Instance<T>.Value accessor must give back the very object the container
        // holds, not a copy.
        Assert.Same(configuration, Instance<IEAspNetCoreConfiguration>.Value);
        var registered = IocManager.Instance.Services.Select(d => d.ServiceType).ToList();
        // The kernel's IUnitOfWorkManager must come earlier in the shared registration list than
        // the configuration service.
        Assert.True(registered.IndexOf(typeof(IUnitOfWorkManager)) < registered.IndexOf(typeof(IEAspNetCoreConfiguration)));
    }

    [Fact]
    public void ModulesStartDependenciesFirstAndEachOnce()
    {
        // Started is static and outlives earlier tests and hosts, so it is emptied before the
        // graph is started again.
        RecordingModule.Started.Clear();

        EModuleStarter.Start(typeof(TopModule), IocManager.Instance);

        // TopModule reaches LeafModule twice, directly and through MiddleModule, yet Leaf appears
        // once and before its dependents.
        Assert.Equal([typeof(LeafModule), typeof(MiddleModule), typeof(TopModule)], RecordingModule.Started);
    }

    [Fact]
    public async Task BackgroundJobsRunFromStartUntilShutdownAndFailuresAreLogged()
    {
        var logs = new ListLoggerProvider();
        // This host is not disposed by await using, because the test must stop and dispose it
        // before inspecting ExecuteTask.
        var app = await TestApp.StartAsync(logs: logs);
        var hosted = app.Services.GetServices<IHostedService>().OfType<EBackgroundJobHostedService>().Single();
        var ran = new TaskCompletionSource();

        var jobs = app.Services.GetRequiredService<IBackgroundJobManager>();
        jobs.Enqueue(_ => throw new InvalidOperationException("任务失败"));
        // This job can only complete if the worker survived the exception thrown by the job queued
        // before it.
        jobs.Enqueue(_ => Task.Run(ran.SetResult));
        await ran.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // The hosted service's loop must still be running after handling the failure.
        Assert.False(hosted.ExecuteTask!.IsCompleted);

        await app.StopAsync();
        await app.DisposeAsync();
        // After shutdown the loop ends by returning normally, not faulted or cancelled.
        Assert.True(hosted.ExecuteTask.IsCompletedSuccessfully);
        Assert.Contains(logs.Entries, e => e.Level == LogLevel.Error && e.Category == typeof(BackgroundJobManager).FullName);
    }

    public abstract class RecordingModule : EModule
    {
        /// <summary>
        /// One list is shared by every RecordingModule subclass, so the order of Add calls is the
        /// order the modules were started.
        /// </summary>
        public static readonly List<Type> Started = [];

        /// <summary>
        /// GetType returns the concrete subclass, such as LeafModule, not the abstract base.
        /// </summary>
        public override void PreInitialize() => Started.Add(GetType());
    }

    public class LeafModule : RecordingModule;

    [DependsOn(typeof(LeafModule))]
    public class MiddleModule : RecordingModule;

    [DependsOn(typeof(MiddleModule), typeof(LeafModule))]
    public class TopModule : RecordingModule;
}
