// Does the host's part with the stand-ins in stubs/.
using System;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Win.ApplicationBuilder;
using Microsoft.Extensions.DependencyInjection;

// Builds a WinForms XAF application in Middle Tier mode with password authentication and automatic
// login, then prints the type names of the resolved security strategy and of the first object
// space provider that Setup returns.
var builder = new WinApplicationBuilder();
builder.Security.UseMiddleTierMode(options => options.CanLogInAutomatically = true).UseAuthentication("Password");
var application = builder.Build();
Console.WriteLine($"Security: {application.ServiceProvider.GetRequiredService<ISecurityStrategyBase>().GetType().Name}");
Console.WriteLine($"Object space provider: {application.Setup()[0].GetType().Name}");
