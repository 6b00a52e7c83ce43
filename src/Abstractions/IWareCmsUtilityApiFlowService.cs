using CMS.Plugin.WareCmsUtilityApi.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using WELDEREX.Flow.Kernel;

namespace CMS.Plugin.WareCmsUtilityApi.Abstractions;

public interface IWareCmsUtilityApiFlowService
{
    Task ProcessAsync(ProcessflowEventArgs args);
}

public static class WareCmsUtilityApiServiceCollectionExtensions
{
    /// <summary>
    /// Registers the flow service in the host's services for the other plug-ins, unless one is there.
    /// </summary>
    public static IServiceCollection TryAddWareCmsUtilityApi(this IServiceCollection services)
    {
        services.TryAddTransient<IWareCmsUtilityApiFlowService, WareCmsUtilityApiFlowService>();
        return services;
    }
}
