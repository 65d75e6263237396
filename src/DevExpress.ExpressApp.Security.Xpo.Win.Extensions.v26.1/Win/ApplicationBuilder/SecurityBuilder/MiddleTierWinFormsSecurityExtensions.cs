/*
 * Connects a WinForms application to a middle-tier server. The extension registers the client,
 * options, criteria patching services and a scoped security strategy, then adds a build step that
 * supplies the object space provider. Authentication schemes are collected by the returned builder
 * after this call. The client factory reads that list only when it is invoked, so schemes added
 * later still count. Security options reach the strategy and the object space handler through
 * IOptions when they are resolved, not when UseMiddleTierMode runs.
 */
using System;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.Internal;
using DevExpress.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace DevExpress.ExpressApp.Win.ApplicationBuilder;

[DXLicenseXAF]
public static class MiddleTierSecurityExtensions {
    /// <summary>
    /// Runs once, before any member of the class is used, and switches the shared web socket helper
    /// to WinForms mode.
    /// </summary>
    static MiddleTierSecurityExtensions() {
        MiddleTierWebSocketHelper.UseWinFormsMode = true;
    }
    public static IMiddleTierAuthenticationBuilder UseMiddleTierMode(this IWinSecurityBuilder securityBuilder,
        Action<MiddleTierSecurityOptions> configureOptions, Action<SecurityModuleOptions>? configureSecurityModule = null) {
        ArgumentNullException.ThrowIfNull(configureOptions);

        var builder = new MiddleTierSecurityBuilder(securityBuilder.Context);
        securityBuilder.Context.Services.AddMiddleTierClient(() => {
            // Checked only when the delegate runs, because schemes are added through the returned
            // builder after UseMiddleTierMode returns.
            if (builder.AuthenticationTypes.Count == 0) {
                const string message = "The authentication type is not specified. " +
                                       "To specify it, use one of the following methods: " +
                                       "AddWindowsAuthentication or AddPasswordAuthentication.";
                throw new InvalidOperationException(message);
            }
            return builder.AuthenticationTypes;
        });
        securityBuilder.Context.Services.Configure(configureOptions);
        // Copies CanLogInAutomatically from the middle-tier options, so a value set through
        // configureOptions reaches AutomaticLoginOptions.
        securityBuilder.Context.Services.AddOptions<AutomaticLoginOptions>()
            .Configure<IOptions<MiddleTierSecurityOptions>>((automaticLoginOptions, middleTierSecurityOptions) => {
                automaticLoginOptions.CanLogInAutomatically = middleTierSecurityOptions.Value.CanLogInAutomatically;
            });
        securityBuilder.Context.Services.AddSingleton<ICriteriaOperatorPatcherEvents, CriteriaOperatorPatcherEventProvider>();
        securityBuilder.Context.Services.AddScoped<CriteriaOperatorPatcherBase, SecurityFunctionPatcherService>();
        securityBuilder.Context.Services.AddSingleton<IExternalAuthenticationSchemeCountProvider, ExternalAuthentication.WinAuthenticationSchemesCountProvider>();
        // Each scope gets its own strategy. The cast requires the registered client to be a
        // WebApiSecuredDataServerClient. Change-password support is false when no password
        // authentication options are registered.
        securityBuilder.Context.Services.AddScoped<ISecurityStrategyBase>(serviceProvider => {
            var xafSecurityOptions = serviceProvider.GetRequiredService<IOptions<MiddleTierSecurityOptions>>().Value;
            var webApiSecuredClient = (WebApiSecuredDataServerClient)serviceProvider.GetRequiredService<WebApiSecuredDataServerClientBase>();
            var passwordAuthenticationOptions = serviceProvider.GetService<IOptions<MiddleTierPasswordAuthenticationOptions>>();
            ISecurityStrategyBase security = new WebApiMiddleTierClientSecurity(webApiSecuredClient, serviceProvider) {
                IsSupportChangePassword = passwordAuthenticationOptions?.Value.IsSupportChangePassword ?? false
            };
            // The core callback runs before the public one, and both run before the strategy is
            // returned.
            xafSecurityOptions?.Events.OnSecurityStrategyCreatedCore?.Invoke(security);
            xafSecurityOptions?.Events.OnSecurityStrategyCreated?.Invoke(security);
            // A handler is attached only if a custom authenticate callback exists when the
            // strategy is created, and it passes this strategy to that callback.
            if (xafSecurityOptions?.Events.OnCustomAuthenticate != null) {
                webApiSecuredClient.CustomAuthenticate += (sender, e) => xafSecurityOptions?.Events.OnCustomAuthenticate.Invoke(sender, security, e);
            }
            return security;
        });
        // Resolves the client and the type info provider once, after the application is built, and
        // the object space handler below reuses them.
        securityBuilder.Context.AddBuildStep(app => {
            var webApiSecuredClient = (WebApiSecuredDataServerClient)app.ServiceProvider
                .GetRequiredService<WebApiSecuredDataServerClientBase>();
            var middleTierXpoTypeInfoSourceProvider = app.ServiceProvider
                .GetRequiredService<IMiddleTierXpoTypeInfoSourceProvider>();
            app.CreateCustomObjectSpaceProvider += (_, e) => {
                var securityOptions = app.ServiceProvider.GetRequiredService<IOptions<MiddleTierSecurityOptions>>().Value;
                // A CustomCreateObjectSpaceProvider callback replaces the default provider.
                // Otherwise a single MiddleTierServerObjectSpaceProvider is added over the client
                // resolved above.
                if (securityOptions.Events.CustomCreateObjectSpaceProvider != null) {
                    var context = new CustomCreateObjectSpaceProviderContext(app.ServiceProvider);
                    IObjectSpaceProvider objectSpaceProvider = securityOptions.Events.CustomCreateObjectSpaceProvider(context);
                    e.ObjectSpaceProviders.Add(objectSpaceProvider);
                }
                else {
                    e.ObjectSpaceProviders.Add(new MiddleTierServerObjectSpaceProvider(app.ServiceProvider,
                        webApiSecuredClient, middleTierXpoTypeInfoSourceProvider));
                }
            };
        });
        securityBuilder.Context.Services.AddScoped<Security.Authentication.ICurrentUserTokenAccessor, Authentication.CurrentUserTokenAccessor>();
        securityBuilder.Context.Modules.AddSecurity(configureSecurityModule);
        return builder;
    }
}
