/*
 * Handles distributed ProcessFlowEto events. Only events whose Activity equals one fixed step name
 * are processed, and all other activities are ignored. For a matching event it reads the serial
 * number and several model objects from the flow item bag. ProcessAsync then opens its own DI
 * scope and unit of work to count sample records and log the count.
 */
using System;
using System.Threading.Tasks;
using CMS.Plugin.MesSuite.Abstractions.Events;
using CMS.Plugin.MesSuite.Abstractions.Models;
using CMS.Plugin.OrderManagement.Abstractions.Models;
using CMS.Plugin.ProcessManagement.Abstractions.Models;
using CMS.Plugin.TraceManagement.Abstractions.Models.Traces;
using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;

namespace CMS.Plugin.WareCmsUtilityApi.EventHandlers;

/// <summary>
///  一个示例，演示领域层的仓储操作
/// </summary>
public class WareCmsUtilityApiEventHandler : IDistributedEventHandler<ProcessFlowEto>, ITransientDependency
{
    private readonly ILogger _logger;
    /// <summary>
    /// Kept so that each processing run can create its own DI scope.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public WareCmsUtilityApiEventHandler(ILogger<WareCmsUtilityApiEventHandler> logger, IServiceProvider serviceProvider)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
    }

    public async Task HandleEventAsync(ProcessFlowEto eventData)
    {
        // Equals is called on Activity directly, so a null Activity throws instead of being
        // skipped.
        if (eventData.Activity.Equals("步骤名称"))
        {
            _logger.LogInformation("SampleEventHandler: Activity=" + eventData.Activity);

            // The indexer result is null-checked before ToString. The model reads use as-casts, so
            // an entry of the wrong type yields null instead of throwing.
            var serialNumber = eventData.FlowItems[FlowItemCollection.SerialNumber]?.ToString();
            var processModel = eventData.FlowItems["ApplicationData"] as ProcessModel;
            var productModel = eventData.FlowItems["ProductModel"] as AssociationProductModel;
            var traceModel = eventData.FlowItems["TraceModel"] as TraceModel;
            var orderModel = eventData.FlowItems["OrderModel"] as OrderModel;

            await ProcessAsync().ConfigureAwait(false);
        }
    }

    private async Task ProcessAsync()
    {
        // The new scope ties the lifetimes of the unit of work manager and the repository to this
        // one call, and disposes them when the call ends.
        using var scope = _serviceProvider.CreateScope();
        var unitOfWorkManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
        // The true argument asks ABP for a new unit of work rather than joining an ambient one.
        using (var uow = unitOfWorkManager.Begin(true))
        {
            var sampleRepository = scope.ServiceProvider.GetRequiredService<ISampleRepository>();
            var count = await sampleRepository.GetCountAsync(null, null).ConfigureAwait(false);
            _logger.LogInformation($"ProcessAsync，Count={count}");
        }
    }
}
