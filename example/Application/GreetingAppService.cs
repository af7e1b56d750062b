/*
 * Sample app service whose public SayHello is exposed as a POST endpoint. Name carries a Required
 * annotation, and the reply greets that name and is marked with IsSuccess true and return code
 * "200".
 */
using System.ComponentModel.DataAnnotations;
using BribeVik.Framework.Application.Contracts;
using BribeVik.Framework.Application.Contracts.Base;
using BribeVik.Framework.Application.Services;
using Microsoft.AspNetCore.Mvc;

namespace BribeVik.Example.Application;

/// <summary>示例应用服务：自动生成端点 POST api/Greeting/SayHello</summary>
public class GreetingAppService : IAppService
{
    [HttpPost]
    public GreetingResponseType SayHello(GreetingRequestType request)
    {
        // BizResult marks the new response in place and returns the same object.
        return new GreetingResponseType { Message = $"你好，{request.Name}" }.BizResult(true);
    }
}

public class GreetingRequestType : EBaseRequestType
{
    [Required(ErrorMessage = "姓名不能为空")]
    public string Name { get; set; }
}

public class GreetingResponseType : EBaseResponseType
{
    public string Message { get; set; }
}
