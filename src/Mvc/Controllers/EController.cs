/*
 * Abstract MVC controller base that marks derived controllers for transient dependency
 * registration.
 */
using BribeVik.Framework.Dependency;
using Microsoft.AspNetCore.Mvc;

namespace BribeVik.Framework.Core.Mvc.Controllers;

public abstract class EController : Controller, ITransientDependency
{
    protected EController()
    {
    }
}
