// Stands in for the Blazored.SessionStorage package (not available here): its registration method.
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.SessionStorage;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services) =>
        services.AddScoped<ISessionStorageService, SessionStorageService>();
}
