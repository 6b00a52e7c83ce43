/*
 * Transient implementation of IWareCmsUtilityApiFlowService. ProcessAsync opens its own service
 * scope and a fresh unit of work, reads the number of sample rows, and logs a fixed message.
 */
using System.Threading.Tasks;
using CMS.Plugin.WareCmsUtilityApi.Abstractions;
using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;
using WELDEREX.Flow.Kernel;
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;

namespace CMS.Plugin.WareCmsUtilityApi.Services
{
    public class WareCmsUtilityApiFlowService : IWareCmsUtilityApiFlowService, ITransientDependency
    {
        private readonly ILogger<WareCmsUtilityApiFlowService> _logger;
        private readonly IServiceProvider _serviceProvider;

        public WareCmsUtilityApiFlowService(
            ILogger<WareCmsUtilityApiFlowService> logger,
            IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        public async Task ProcessAsync(ProcessflowEventArgs args)
        {
            using var scope = _serviceProvider.CreateScope();
            var unitOfWorkManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
            // requiresNew keeps this unit of work separate from any ambient one; it is disposed
            // before the scope when the method returns.
            using var uow = unitOfWorkManager.Begin(requiresNew: true);

            var sampleRepository = scope.ServiceProvider.GetRequiredService<ISampleRepository>();
            // The repository comes from the new scope, so it uses that scope's database context
            // rather than one shared with the caller.
            var count = await sampleRepository.GetCountAsync().ConfigureAwait(false);

            _logger.LogInformation("WareCmsUtilityApiFlowService：ProcessAsync()");
        }
    }
}
