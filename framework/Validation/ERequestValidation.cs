/*
 * Checks a request against its data annotations and its own Validate method and returns every
 * error message, so one reply can list all problems. The work is synchronous, and the task is
 * already complete when returned.
 */
using System.ComponentModel.DataAnnotations;

namespace BribeVik.Framework.Validation;

/// <summary>
/// 请求报文校验：自动规则为数据注解特性，手动规则为请求实现的 <see cref="IValidatableObject.Validate"/>
/// （可从 ValidationContext.Items["action"] 取得操作名）。
/// </summary>
public static class ERequestValidation
{
    /// <summary>校验请求并返回全部错误；无错误时返回空列表</summary>
    public static Task<List<EValidationError>> ValidateAsync(object request, string actionName)
    {
        // The action name goes into the context's Items, where a manual rule can read it.
        var context = new ValidationContext(request, null, new Dictionary<object, object> { ["action"] = actionName });
        var results = new List<ValidationResult>();

        // 自动规则；全部通过时 Validator 会接着执行手动规则
        if (!Validator.TryValidateObject(request, context, results, validateAllProperties: true)
            && request is IValidatableObject manual)
        {
            // 自动规则已失败时 Validator 不再执行手动规则，这里补上，以返回全部错误
            results.AddRange(manual.Validate(context));
        }

        // Only messages are kept and member names are dropped. Annotation errors come before
        // manual ones.
        return Task.FromResult(results.Select(r => new EValidationError { Message = r.ErrorMessage }).ToList());
    }
}
