/*
 * Collects the authentication scheme names for a middle-tier WinForms client. It rejects a name
 * that is already present, and lets each new scheme add its own services to the application
 * builder's service collection.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.Security;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.ExpressApp.Win.ApplicationBuilder;

class MiddleTierSecurityBuilder : IMiddleTierAuthenticationBuilder {
    public List<string> AuthenticationTypes { get; set; } = [];
    public MiddleTierSecurityBuilder(IWinApplicationBuilder context) {
        Context = context;
    }
    public IWinApplicationBuilder Context { get; }
    public void UseAuthentication(string authenticationType, Action<IServiceCollection>? configureServices = null) {
        // A repeated name throws before configureServices runs, so each scheme's services are
        // registered at most once.
        if (!AuthenticationTypes.Contains(authenticationType)) {
            AuthenticationTypes.Add(authenticationType);
            if (configureServices != null) {
                configureServices(Context.Services);
            }
        }
        else {
            string message = $"Authentication scheme already exists: {authenticationType}";
            throw new InvalidOperationException(message);
        }
    }
}
