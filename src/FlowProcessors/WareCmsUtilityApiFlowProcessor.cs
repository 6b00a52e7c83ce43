/*
 * Flow-engine hook that only acts in the execute phase. When the sender is an Activity whose name
 * equals one fixed activity name, it pulls the process, order, product and trace models out of the
 * event's data items. It then counts sample rows in a fresh scope and unit of work and logs the
 * instance id, process name and activity name. Enter and exit complete at once without doing
 * anything. Because the processor is a singleton, it creates a new scope on each call to reach
 * scoped services.
 */
using System;
using System.Threading.Tasks;
using CMS.Plugin.FlowManagement.Abstractions;
using CMS.Plugin.FlowManagement.Abstractions.Models;
using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;
using WELDEREX.Flow.Kernel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;
using CMS.Plugin.ProcessManagement.Abstractions.Models;
using CMS.Plugin.OrderManagement.Abstractions.Models;
using CMS.Plugin.TraceManagement.Abstractions.Models.Traces;

namespace CMS.Plugin.WareCmsUtilityApi.FlowProcessors
{
    public class WareCmsUtilityApiFlowProcessor : IFlowProcessor, ISingletonDependency
    {
        private readonly ILogger<WareCmsUtilityApiFlowProcessor> _logger;
        /// <summary>
        /// Held by a singleton, so scoped services are taken from a new scope per call rather than
        /// straight from this provider.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public WareCmsUtilityApiFlowProcessor(ILogger<WareCmsUtilityApiFlowProcessor> logger,
          IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        public Task OnEnterAsync(FlowProcessor flowProcessor, object sender, EventArgs args)
        {
            return Task.CompletedTask;
        }

        public async Task OnExecuteAsync(FlowProcessor flowProcessor, object sender, EventArgs args)
        {
            if (sender is WELDEREX.Flow.Kernel.Activity activity)
            {
                // Execute events for activities are expected to carry ProcessflowEventArgs whose
                // DataItems contain an "Instance_ProcID" entry.
                var eventArgs = args as ProcessflowEventArgs;
                var procID = eventArgs.DataItems["Instance_ProcID"];

                // Only this one activity name triggers work; every other activity passes through
                // with nothing done and nothing logged.
                if (activity.Name == "第三方系统合格判断")
                {
                    // Each as-cast yields null when the stored item has a different type, so these
                    // models may be null.
                    var processModel = eventArgs.DataItems.ApplicationData as ProcessModel;
                    var orderModel = eventArgs.DataItems["OrderModel"] as OrderModel;
                    var productModel = eventArgs.DataItems["ProductModel"] as AssociationProductModel;
                    var traceModel = eventArgs.DataItems["TraceModel"] as TraceModel;

                    await ProcessAsync().ConfigureAwait(false);

                    _logger.LogInformation($"执行流程：实例={procID} -> {flowProcessor.ProcName} -> {activity.Name} ProductionFlowProcessor");
                }
            }
        }

        private async Task ProcessAsync()
        {
            using var scope = _serviceProvider.CreateScope();
            var unitOfWorkManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
            // requiresNew opens a unit of work independent of any ambient one; it is disposed
            // before the scope because using-declarations dispose in reverse order.
            using var uow = unitOfWorkManager.Begin(requiresNew: true);

            var sampleRepository = scope.ServiceProvider.GetRequiredService<ISampleRepository>();
            var count = await sampleRepository.GetCountAsync().ConfigureAwait(false);
            _logger.LogInformation($"ProcessAsync，Count={count}");
        }

        public Task OnExitAsync(FlowProcessor flowProcessor, object sender, EventArgs args)
        {
            return Task.CompletedTask;
        }
    }
}
