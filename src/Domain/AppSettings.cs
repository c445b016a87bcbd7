/*
 * Loads appsettings.json once from the app's base folder, with environment variables overriding
 * it; GetValue returns default(T) for a missing key.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace ERP.Domain.Components;

public static class AppSettings
{
    public static IConfiguration Configuration { get; } = new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory)
        .AddJsonFile("appsettings.json")
        .AddEnvironmentVariables()
        .Build();

    public static T GetValue<T>(string key) => Configuration.GetValue<T>(key);
}
