/*
 * Wires the framework into an ASP.NET Core host in two steps that must run in order. AddECore
 * hands the service collection to IocManager and starts the module tree so modules can register.
 * It then adds controllers with the framework's global filters, app-service discovery, Swagger and
 * a hosted background service. UseECore later gives IocManager the built root provider and buffers
 * every request body. Until UseECore runs, IocManager.Resolve throws.
 */
using BribeVik.Framework.Core.Host;
using BribeVik.Framework.Core.Logging;
using BribeVik.Framework.Core.Mvc.Filters;
using BribeVik.Framework.Core.Mvc.Routing;
using BribeVik.Framework.Core.Mvc.Uow;
using BribeVik.Framework.Core.Swagger;
using BribeVik.Framework.Dependency;
using BribeVik.Framework.Modules;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.OpenApi;

namespace BribeVik.Framework.Core;

/// <summary>
/// 把框架核心模块接入 ASP.NET Core：服务注册（AddECore）与管道（UseECore）
/// </summary>
public static class ECoreExtensions
{
    /// <summary>Swagger 文档（与路由模板第一段一致）</summary>
    private static readonly string[] SwaggerDocuments = ["api", "pub", "task"];

    /// <summary>启动 <see cref="ECoreModule"/> 及其依赖模块，并注册过滤器、服务路由、Swagger 与后台任务宿主</summary>
    public static IServiceCollection AddECore(this IServiceCollection services)
    {
        // Must precede module start-up, since modules register through IocManager.Services.
        IocManager.Instance.Services = services;
        EModuleStarter.Start(typeof(ECoreModule), IocManager.Instance);

        services.AddHttpContextAccessor();
        // Code asking for Castle's ILoggerFactory gets the adapter, so its log lines go through
        // Microsoft logging.
        services.AddSingleton<Castle.Core.Logging.ILoggerFactory, EMicrosoftLoggerFactoryAdapter>();
        services.AddHostedService<EBackgroundJobHostedService>();

        services.AddControllers(options =>
            {
                // Added as global filters, so handwritten controllers get them as well as
                // generated ones.
                options.Filters.Add<EAuthorizationFilter>();
                options.Filters.Add<EValidationActionFilter>();
                options.Filters.Add<EExceptionFilter>();
                options.Filters.Add<EUowResultFilter>();
            })
            .AddApplicationPart(typeof(ECoreModule).Assembly)
            .ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new EServiceControllerFeatureProvider()));
        // TryAddEnumerable keeps a repeated AddECore call from adding the same model provider
        // twice.
        services.TryAddEnumerable(ServiceDescriptor.Transient<IApplicationModelProvider, EServiceModelProvider>());

        services.AddSwaggerGen(options =>
        {
            foreach (var document in SwaggerDocuments)
            {
                // One document per first route segment, each named, titled and versioned after
                // that segment, e.g. served at swagger/api/swagger.json.
                options.SwaggerDoc(document, new OpenApiInfo { Title = document, Version = document });
            }
            // Custom ids keep schemas apart when types share a short name.
            options.CustomSchemaIds(ESwaggerSchemaId.Resolve);
        });

        return services;
    }

    /// <summary>把宿主的根服务提供程序交给 IocManager，并开启请求体缓冲（异常邮件需重读请求体）</summary>
    public static IApplicationBuilder UseECore(this IApplicationBuilder app)
    {
        IocManager.Instance.ServiceProvider = app.ApplicationServices;
        // Runs for every request that passes this point in the pipeline, so it should sit before
        // anything that reads the body.
        return app.Use((context, next) =>
        {
            // EnableBuffering makes the body stream seekable, so it can be rewound and read again
            // after model binding has consumed it.
            context.Request.EnableBuffering();
            return next(context);
        });
    }
}
