// Plain stand-ins for the DevExpress parts this library calls (XAF, WinForms, security, Middle Tier client, licensing).
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Authentication;
using DevExpress.ExpressApp.Security.ClientServer;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.ExpressApp {
    public interface IObjectSpaceProvider { }
    public interface ICriteriaOperatorPatcherEvents { }
    public abstract class CriteriaOperatorPatcherBase { }
}

namespace DevExpress.ExpressApp.Internal {
    public abstract class CriteriaOperatorPatcherEventProviderBase : ICriteriaOperatorPatcherEvents {
        protected abstract ICriteriaOperatorPatcherEvents? Events { get; }
    }
}

namespace DevExpress.ExpressApp.ApplicationBuilder {
    public class MiddleTierSecurityOptions {
        public bool CanLogInAutomatically { get; set; }
        public MiddleTierSecurityEvents Events { get; } = new();
    }
    public class MiddleTierSecurityEvents : ICriteriaOperatorPatcherEvents {
        public Action<ISecurityStrategyBase>? OnSecurityStrategyCreatedCore { get; set; }
        public Action<ISecurityStrategyBase>? OnSecurityStrategyCreated { get; set; }
        public Action<object?, ISecurityStrategyBase, EventArgs>? OnCustomAuthenticate { get; set; }
        public Func<CustomCreateObjectSpaceProviderContext, IObjectSpaceProvider>? CustomCreateObjectSpaceProvider { get; set; }
    }
    public class AutomaticLoginOptions {
        public bool CanLogInAutomatically { get; set; }
    }
    public class CustomCreateObjectSpaceProviderContext(IServiceProvider serviceProvider) {
        public IServiceProvider ServiceProvider { get; } = serviceProvider;
    }
    public class ModulesBuilder {
        public void AddSecurity(Action<SecurityModuleOptions>? configureOptions) => configureOptions?.Invoke(new());
    }
}

namespace DevExpress.ExpressApp.Win {
    public class CreateCustomObjectSpaceProviderEventArgs : EventArgs {
        public List<IObjectSpaceProvider> ObjectSpaceProviders { get; } = [];
    }
    public class WinApplication(IServiceProvider serviceProvider) {
        public IServiceProvider ServiceProvider { get; } = serviceProvider;
        public event EventHandler<CreateCustomObjectSpaceProviderEventArgs>? CreateCustomObjectSpaceProvider;
        /// <summary>
        /// In this stub, Setup only raises CreateCustomObjectSpaceProvider and returns the
        /// providers the handlers added, unlike XAF, where Setup returns void and sets up the
        /// application itself.
        /// </summary>
        public List<IObjectSpaceProvider> Setup() {
            var e = new CreateCustomObjectSpaceProviderEventArgs();
            CreateCustomObjectSpaceProvider?.Invoke(this, e);
            return e.ObjectSpaceProviders;
        }
    }
}

namespace DevExpress.ExpressApp.Win.ApplicationBuilder {
    public interface IWinApplicationBuilder {
        IServiceCollection Services { get; }
        ModulesBuilder Modules { get; }
        void AddBuildStep(Action<WinApplication> buildStep);
    }
    public interface IWinSecurityBuilder {
        IWinApplicationBuilder Context { get; }
    }
    public interface IMiddleTierAuthenticationBuilder {
        void UseAuthentication(string authenticationType, Action<IServiceCollection>? configureServices = null);
    }
    public class WinApplicationBuilder : IWinApplicationBuilder, IWinSecurityBuilder {
        readonly List<Action<WinApplication>> buildSteps = [];
        public IServiceCollection Services { get; } = new ServiceCollection();
        public ModulesBuilder Modules { get; } = new();
        public IWinSecurityBuilder Security => this;
        IWinApplicationBuilder IWinSecurityBuilder.Context => this;
        public void AddBuildStep(Action<WinApplication> buildStep) => buildSteps.Add(buildStep);
        public WinApplication Build() {
            var application = new WinApplication(Services.BuildServiceProvider());
            buildSteps.ForEach(buildStep => buildStep(application));
            return application;
        }
    }
}

namespace DevExpress.ExpressApp.Win.Authentication {
    public class CurrentUserTokenAccessor : ICurrentUserTokenAccessor { }
}

namespace DevExpress.ExpressApp.Win.ExternalAuthentication {
    public class WinAuthenticationSchemesCountProvider : IExternalAuthenticationSchemeCountProvider { }
}

namespace DevExpress.ExpressApp.Security {
    public interface ISecurityStrategyBase { }
    public interface IExternalAuthenticationSchemeCountProvider { }
    public class SecurityModuleOptions { }
    public class MiddleTierPasswordAuthenticationOptions {
        public bool IsSupportChangePassword { get; set; }
    }
}

namespace DevExpress.ExpressApp.Security.Authentication {
    public interface ICurrentUserTokenAccessor { }
}

namespace DevExpress.ExpressApp.Security.Internal {
    public class SecurityFunctionPatcherService : CriteriaOperatorPatcherBase { }
}

namespace DevExpress.ExpressApp.Security.ClientServer {
    public abstract class WebApiSecuredDataServerClientBase { }
    public class WebApiSecuredDataServerClient(List<string> authenticationTypes) : WebApiSecuredDataServerClientBase {
        public List<string> AuthenticationTypes { get; } = authenticationTypes;
        public event EventHandler? CustomAuthenticate;
        /// <summary>
        /// In this stub, LogOn only raises CustomAuthenticate, unlike the DevExpress client, which
        /// sends the logon to the Middle Tier server.
        /// </summary>
        public void LogOn() => CustomAuthenticate?.Invoke(this, EventArgs.Empty);
    }
    public class WebApiMiddleTierClientSecurity : ISecurityStrategyBase {
        /// <summary>
        /// This constructor ignores both arguments, unlike the DevExpress class, which uses the
        /// client to reach the Middle Tier server.
        /// </summary>
        public WebApiMiddleTierClientSecurity(WebApiSecuredDataServerClient client, IServiceProvider serviceProvider) { }
        public bool IsSupportChangePassword { get; set; }
    }
    public class MiddleTierServerObjectSpaceProvider : IObjectSpaceProvider {
        /// <summary>
        /// This constructor also ignores its arguments, unlike the DevExpress provider, which loads
        /// and saves objects through the client.
        /// </summary>
        public MiddleTierServerObjectSpaceProvider(IServiceProvider serviceProvider, WebApiSecuredDataServerClient client,
            IMiddleTierXpoTypeInfoSourceProvider typeInfoSourceProvider) { }
    }
}

namespace DevExpress.ExpressApp.MiddleTier {
    public static class MiddleTierWebSocketHelper {
        public static bool UseWinFormsMode { get; set; }
    }
    public interface IMiddleTierXpoTypeInfoSourceProvider { }
    class MiddleTierXpoTypeInfoSourceProvider : IMiddleTierXpoTypeInfoSourceProvider { }
    public static class MiddleTierClientServiceCollectionExtensions {
        public static IServiceCollection AddMiddleTierClient(this IServiceCollection services, Func<List<string>> getAuthenticationTypes) =>
            services.AddSingleton<WebApiSecuredDataServerClientBase>(_ => new WebApiSecuredDataServerClient(getAuthenticationTypes()))
                .AddSingleton<IMiddleTierXpoTypeInfoSourceProvider, MiddleTierXpoTypeInfoSourceProvider>();
    }
}

namespace DevExpress.Licensing {
    // A marker only: no licence key and no check.
    public sealed class DXLicenseXAFAttribute : Attribute { }
}
