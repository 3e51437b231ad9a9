using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Welrodex.Client;

/// <summary>Every service the library injects or constructs; the program and the tests both call this.</summary>
public static class Registrations
{
    public static IServiceCollection AddWelrodexClient(this IServiceCollection services, IConfiguration configuration)
    {
        return services;
    }
}
