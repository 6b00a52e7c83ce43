/*
 * Periodic ABP worker that runs every five minutes and once right after it starts. Each tick
 * resolves the project accessor from that run's service provider and loads the current project.
 * The class also computes overall equipment efficiency as the product of three runtime variables,
 * each read through VariableService. A variable that cannot be read or parsed counts as 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CMS.Project;
using CMS.Project.Abstractions;
using CMS.Extensions.Variable;
using CMS.Unit.RuntimeValue.Models;
using KissUtil.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.BackgroundWorkers;
using Volo.Abp.Threading;


namespace CMS.Plugin.WareCmsUtilityApi.Workers
{
    public class WareCmsUtilityApiWorker : AsyncPeriodicBackgroundWorkerBase
    {
        private readonly ILogger<WareCmsUtilityApiWorker> _logger;
        private readonly VariableService _variableService;

        public WareCmsUtilityApiWorker(ILogger<WareCmsUtilityApiWorker> logger,
           AbpAsyncTimer timer, VariableService variableService,
           IServiceScopeFactory serviceScopeFactory) : base(timer, serviceScopeFactory)
        {
            _logger = logger;
            _variableService = variableService;
            // The timer period is in milliseconds: 300,000 ms is 5 minutes.
            Timer.Period = 300_000; //5min
            Timer.RunOnStart = true; //服务启动立即执行一次
        }

        protected override async Task DoWorkAsync(PeriodicBackgroundWorkerContext workerContext)
        {
            // workerContext.ServiceProvider is the scope the base class creates for this run, so
            // scoped services resolved here end with the tick.
            var projectAccessor = workerContext.ServiceProvider.GetRequiredService<IProjectAccessor>();
            var project = await projectAccessor.GetProjectAsync(CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// 计算总体设备效率
        /// </summary>
        public async Task<double> CalculateOEEAsync()
        {
            //可用率
            double availability = await ReadDoubleValueAsync("Availability").ConfigureAwait(false);

            //性能效率
            double performance = await ReadDoubleValueAsync("Performance").ConfigureAwait(false);
          
            //质量效率
            double quality = await ReadDoubleValueAsync("Quality").ConfigureAwait(false);

            // Example: 0.9 × 0.95 × 0.98 = 0.8379. Any factor read as 0 makes the whole result 0.
            return availability * performance * quality;
        }

        public async Task<double> ReadDoubleValueAsync(string variableName)
        {
            var variable = await _variableService.ReadValueAsync(variableName).ConfigureAwait(false);
            return variable?.Content?.Value?.SafeString().ToDoubleOrNull() ?? 0;
        }
    }
}
