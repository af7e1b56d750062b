/*
 * Sample services and request types that the web tests call. The IAppService classes become auto
 * controllers under api, or under task for the TaskServices namespace, and the IPubService class
 * is served under pub. BlogController is handwritten and shares the api/Blog prefix with
 * BlogAppService. The request bodies steer each action: Fail chooses an exception by Kind, and Uow
 * reports how its ambient transaction ended through the static UowOutcome while taking its HTTP
 * status from the request. ClashResponseType and the two Detail classes reuse short names, so any
 * code that names types by their short name has to tell them apart.
 */
using System.ComponentModel.DataAnnotations;
using System.Transactions;
using BribeVik.Framework.Application.Contracts;
using BribeVik.Framework.Application.Contracts.Base;
using BribeVik.Framework.Application.Services;
using BribeVik.Framework.Authorization;
using BribeVik.Framework.Core.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace BribeVik.Framework.Core.Tests
{
    /// <summary>Auto controller: api/Sample/{action}.</summary>
    public class SampleAppService : IAppService
    {
        /// <summary>Set by a test; the action reports how its unit of work ended (null: it ran in none).</summary>
        public static TaskCompletionSource<TransactionStatus?> UowOutcome = new();

        /// <summary>
        /// The action itself always succeeds; only validation of SampleRequestType can turn the
        /// request away.
        /// </summary>
        [HttpPost]
        public EBaseResponseType Echo(SampleRequestType request) => new EBaseResponseType().BizResult(true);

        [HttpPost]
        [EAuthorize]
        public EBaseResponseType Secure() => new EBaseResponseType().BizResult(true);

        [HttpPost]
        public EBaseResponseType Fail(FailRequestType request) => throw (request.Kind switch
        {
            "biz" => new EBizException("库存不足"),
            "auth" => new EAuthException("令牌已吊销"),
            _ => new InvalidOperationException("内部细节"),
        });

        [HttpPost]
        public IActionResult Uow(UowRequestType request)
        {
            // The transaction is ambient and is present only if something around the action opened
            // a TransactionScope.
            var transaction = Transaction.Current;
            if (transaction is null)
            {
                UowOutcome.TrySetResult(null);
            }
            else
            {
                // Fires once the transaction commits or aborts. TrySetResult ignores later calls,
                // so a test must put a fresh UowOutcome in place before each request.
                transaction.TransactionCompleted += (_, e) => UowOutcome.TrySetResult(e.Transaction!.TransactionInformation.Status);
            }

            if (request.Throw)
            {
                // This throw comes after the handler is attached, so an abort caused by the
                // exception is still reported.
                throw new EBizException("业务失败");
            }
            // The status code and the body's business result are set separately, so a test can
            // send, for example, Status 500 with Succeed true.
            return new ObjectResult(new EBaseResponseType().BizResult(request.Succeed)) { StatusCode = request.Status };
        }

        /// <summary>Uses types whose short names clash: with the framework's, within this assembly, and as generic arguments.</summary>
        [HttpPost]
        public ClashResponseType Clash() => new();
    }

    public class SampleRequestType : EBaseRequestType, IValidatableObject
    {
        [Required(ErrorMessage = "姓名不能为空")]
        public string Name { get; set; }

        public int Age { get; set; }

        /// <summary>
        /// Reports an error only when the context's Items carry "action" equal to "Echo"; MVC's own
        /// validation passes no action and gets no result.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // MVC's own model validation calls this too, without an action name
            if (validationContext.Items.TryGetValue("action", out var action) && Equals(action, nameof(SampleAppService.Echo)) && Age < 0)
            {
                // For example, Age -1 posted to Echo yields this error, while the same body sent
                // to another action yields none.
                yield return new ValidationResult("年龄不能为负数");
            }
        }
    }

    public class FailRequestType : EBaseRequestType
    {
        public string Kind { get; set; }
    }

    public class UowRequestType : EBaseRequestType
    {
        /// <summary>
        /// With these defaults, an empty "{}" body means a 200 reply with a successful business
        /// result and no throw.
        /// </summary>
        public bool Succeed { get; set; } = true;
        public int Status { get; set; } = 200;
        public bool Throw { get; set; }
    }

    /// <summary>
    /// Shares its short name with the framework's
    /// Application.Contracts.Health.CheckHealthResponseType.
    /// </summary>
    public class CheckHealthResponseType : EBaseResponseType
    {
    }

    public class ClashResponseType
    {
        public CheckHealthResponseType Own { get; set; }
        /// <summary>
        /// Inside this class, Tuple means the nested Tuple&lt;T&gt; below, so this property uses it
        /// and the next one needs the System prefix.
        /// </summary>
        public Tuple<CheckHealthResponseType> OwnTuple { get; set; }
        public System.Tuple<CheckHealthResponseType> SystemTuple { get; set; }
        /// <summary>
        /// The framework's same-named type, used as a generic argument.
        /// </summary>
        public System.Tuple<Application.Contracts.Health.CheckHealthResponseType> FrameworkTuple { get; set; }
        public Detail Inner { get; set; }
        /// <summary>
        /// Same short name as the nested Detail above, but from another namespace.
        /// </summary>
        public TaskServices.Detail Outer { get; set; }

        public class Detail
        {
        }

        public class Tuple<T>
        {
            public T Item1 { get; set; }
        }
    }

    /// <summary>Pub service: pub/Order/{action}, every parameter from the body.</summary>
    public class OrderPubService : IPubService
    {
        /// <summary>
        /// As a pub service, name is read from the request body, not from the query.
        /// </summary>
        [HttpPost]
        public string Hello(string name) => "你好，" + name;
    }

    /// <summary>Auto controller on api/Blog that the handwritten one below displaces.</summary>
    public class BlogAppService : IAppService
    {
        [HttpPost]
        public string Draft() => "auto";
    }

    /// <summary>
    /// The explicit route puts this controller on the api/Blog prefix that BlogAppService would
    /// also get.
    /// </summary>
    [Route("api/Blog/[action]")]
    public class BlogController : EController
    {
        [HttpPost]
        public string Publish([FromBody] FailRequestType request) => request.Kind == "biz" ? throw new EBizException("已发布") : "handwritten";
    }
}

namespace BribeVik.Framework.Core.Tests.TaskServices
{
    /// <summary>Task service by namespace: task/Cleanup/{action}.</summary>
    public class CleanupAppService : IAppService
    {
        [HttpPost]
        public string Run() => "done";
    }

    /// <summary>
    /// Shares its short name with ClashResponseType.Detail.
    /// </summary>
    public class Detail
    {
    }
}
