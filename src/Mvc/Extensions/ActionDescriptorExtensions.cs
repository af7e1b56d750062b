/*
 * Extensions that test whether an MVC ActionDescriptor belongs to a controller action. They narrow
 * it to ControllerActionDescriptor and throw EException when it is some other kind, so callers can
 * reach the action's MethodInfo.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace BribeVik.Framework.Core.Mvc.Extensions;

public static class ActionDescriptorExtensions
{
    public static ControllerActionDescriptor AsControllerActionDescriptor(this ActionDescriptor actionDescriptor)
    {
        if (!IsControllerAction(actionDescriptor))
        {
            throw new EException($"actionDescriptor should be type of {typeof(ControllerActionDescriptor).AssemblyQualifiedName}");
        }

        // This cast cannot yield null, because the type check above has already passed.
        return actionDescriptor as ControllerActionDescriptor;
    }

    /// <summary>
    /// Throws EException for descriptors that are not controller actions, rather than returning
    /// null.
    /// </summary>
    public static MethodInfo GetMethodInfo(this ActionDescriptor actionDescriptor)
    {
        return actionDescriptor.AsControllerActionDescriptor().MethodInfo;
    }

    public static bool IsControllerAction(this ActionDescriptor actionDescriptor)
    {
        return actionDescriptor is ControllerActionDescriptor;
    }
}
