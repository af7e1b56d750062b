using System;
using BribeVik.Framework.Domain.Uow;
using Microsoft.AspNetCore.Http;

namespace BribeVik.Framework.Core.Uow;

/// <summary>
/// 工作单元中间件配置
/// </summary>
public class UnitOfWorkMiddlewareOptions
{
    /// <summary>工作单元过滤器，判断当前请求是否启用工作单元</summary>
    public Func<HttpContext, bool> Filter { get; set; } = context => true;

    /// <summary>工作单元选项工厂</summary>
    public Func<HttpContext, UnitOfWorkOptions> OptionsFactory { get; set; } = context => new UnitOfWorkOptions();
}
