/*
 * Starts the sample host: UTF-8 console, framework services, then UseECore, unit of work and
 * Swagger before controllers.
 */
using BribeVik.Framework.Core;
using BribeVik.Framework.Core.Host;
using BribeVik.Framework.Core.Uow;

EConsoleEncoding.EnsureUtf8();

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddECore();

var app = builder.Build();
app.UseECore();
app.UseUnitOfWork();
app.UseSwagger();
app.MapControllers();
app.Run();
