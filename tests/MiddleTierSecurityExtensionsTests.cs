/*
 * Tests UseMiddleTierMode and UseAuthentication on a WinApplicationBuilder with xUnit. Each test
 * configures the builder, calls Build, and then inspects the application's service provider and
 * the providers that Setup returns. The first test checks the registered services, the option
 * values and the event callbacks. The second checks that CustomCreateObjectSpaceProvider replaces
 * the default provider. The third checks the errors for a null argument, a missing authentication
 * type and a repeated UseAuthentication call.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Authentication;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Win.ApplicationBuilder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace DevExpress.ExpressApp.Win.Tests;

public class MiddleTierSecurityExtensionsTests {
    /// <summary>
    /// An empty provider; the second test tells it apart from a MiddleTierServerObjectSpaceProvider
    /// only by reference identity.
    /// </summary>
    class CustomObjectSpaceProvider : IObjectSpaceProvider { }

    [Fact]
    public void UseMiddleTierModeSetsUpTheApplication() {
        var builder = new WinApplicationBuilder();
        var created = new List<ISecurityStrategyBase>();
        ISecurityStrategyBase? authenticated = null;
        SecurityModuleOptions? securityModuleOptions = null;
        builder.Security.UseMiddleTierMode(options => {
            options.CanLogInAutomatically = true;
            // The core and public created callbacks both append to one list, so the later
            // expectation of the same security object twice shows that each callback ran once for
            // that instance.
            options.Events.OnSecurityStrategyCreatedCore = created.Add;
            options.Events.OnSecurityStrategyCreated = created.Add;
            // Records the security object that is passed when the client raises
            // CustomAuthenticate, so that its identity can be compared later.
            options.Events.OnCustomAuthenticate = (_, security, _) => authenticated = security;
        }, options => securityModuleOptions = options)
            .UseAuthentication("Password", services => services.Configure<MiddleTierPasswordAuthenticationOptions>(
                options => options.IsSupportChangePassword = true));
        var application = builder.Build();
        var serviceProvider = application.ServiceProvider;

        Assert.NotNull(securityModuleOptions);
        // The CanLogInAutomatically value set in the first callback is expected to reach
        // AutomaticLoginOptions through the options system.
        Assert.True(serviceProvider.GetRequiredService<IOptions<AutomaticLoginOptions>>().Value.CanLogInAutomatically);
        Assert.All([typeof(ICriteriaOperatorPatcherEvents), typeof(CriteriaOperatorPatcherBase),
            typeof(IExternalAuthenticationSchemeCountProvider), typeof(ICurrentUserTokenAccessor)],
            service => serviceProvider.GetRequiredService(service));
        var security = serviceProvider.GetRequiredService<ISecurityStrategyBase>();
        // The IsSupportChangePassword value configured for MiddleTierPasswordAuthenticationOptions
        // in the UseAuthentication callback is expected to show on the resolved security object.
        Assert.True(Assert.IsType<WebApiMiddleTierClientSecurity>(security).IsSupportChangePassword);
        Assert.Equal([security, security], created);
        // The client is resolved through its base type, so a cast is needed to reach
        // AuthenticationTypes and LogOn.
        var client = (WebApiSecuredDataServerClient)serviceProvider.GetRequiredService<WebApiSecuredDataServerClientBase>();
        Assert.Equal(["Password"], client.AuthenticationTypes);
        // LogOn raises CustomAuthenticate, which should reach OnCustomAuthenticate with the same
        // singleton security instance.
        client.LogOn();
        Assert.Same(security, authenticated);
        // Without a custom factory, Setup should yield exactly one provider, and it should be the
        // Middle Tier one.
        Assert.IsType<MiddleTierServerObjectSpaceProvider>(Assert.Single(application.Setup()));
    }

    [Fact]
    public void CustomCreateObjectSpaceProviderReplacesTheMiddleTierProvider() {
        var builder = new WinApplicationBuilder();
        var objectSpaceProvider = new CustomObjectSpaceProvider();
        IServiceProvider? contextServiceProvider = null;
        builder.Security.UseMiddleTierMode(options => options.Events.CustomCreateObjectSpaceProvider = context => {
            contextServiceProvider = context.ServiceProvider;
            return objectSpaceProvider;
        }).UseAuthentication("Password");
        var application = builder.Build();

        Assert.Same(objectSpaceProvider, Assert.Single(application.Setup()));
        // The factory context is expected to carry the application's own service provider, not a
        // separate scope.
        Assert.Same(application.ServiceProvider, contextServiceProvider);
    }

    [Fact]
    public void MisuseFails() {
        var builder = new WinApplicationBuilder();
        Assert.Throws<ArgumentNullException>(() => builder.Security.UseMiddleTierMode(null!));

        var authentication = builder.Security.UseMiddleTierMode(_ => { });
        // Leaving out UseAuthentication does not fail when UseMiddleTierMode is called, only later
        // at Build.
        var missing = Assert.Throws<InvalidOperationException>(() => builder.Build());
        Assert.StartsWith("The authentication type is not specified.", missing.Message);

        authentication.UseAuthentication("Password");
        // A second UseAuthentication call on the same builder throws.
        Assert.Throws<InvalidOperationException>(() => authentication.UseAuthentication("Password"));
    }
}
