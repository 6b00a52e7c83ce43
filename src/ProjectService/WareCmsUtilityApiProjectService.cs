/*
 * Project-level service that watches two named runtime variables through a
 * FlowVariableChannelListener while it runs. On each change it logs the old and new values, then
 * starts a background task that counts sample rows and posts a fixed sample to the external HTTP
 * API. StartAsync builds the listener and hooks the handler before the base start. StopAsync
 * unhooks the handler and disposes the listener so that a later start can build a new one. The
 * watched-name dictionary is state that StartAsync writes and the handler reads.
 */
using CMS.Project;
using CMS.Project.Abstractions;
using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Plugin.FlowManagement.Abstractions.FlowBusiness;
using System.Threading.Tasks;
using CMS.Plugin.WareCmsUtilityApi.Apis;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.Samples;
using Volo.Abp.Uow;

namespace CMS.Plugin.WareCmsUtilityApi.ProjectService
{
    public class WareCmsUtilityApiProjectService : BaseProjectService
    {
        private IServiceProvider _serviceProvider;
        private readonly ILogger<WareCmsUtilityApiProjectService> _logger;
        private readonly IVariableDataCache _variableDataCache;
        /// <summary>
        /// Null before the first StartAsync and again after StopAsync.
        /// </summary>
        private FlowVariableChannelListener? _channelListener;
        /// <summary>
        /// Keys are the variable names given to the channel and used for filtering; the values are
        /// display labels.
        /// </summary>
        private Dictionary<string, string>? _monitorVariableNames;

        public override string Key => "WareCmsUtilityApi";
        public override string Description => "WareCmsUtilityApi服务";
        public override bool AuthRequired => true;

        public WareCmsUtilityApiProjectService(IServiceProvider serviceProvider, ILogger<WareCmsUtilityApiProjectService> logger, IVariableDataCache variableDataCache)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
            _variableDataCache = variableDataCache;
        }

        public override async Task StartAsync(IServiceProvider serviceProvider)
        {
            // A second start while running returns early, so no second listener or duplicate
            // subscription is created.
            if (State == ProjectServiceState.Running) { return; }

            _monitorVariableNames = new Dictionary<string, string>
            {
                { "WareCmsUtilityApi_Variable1", "监听变量1" },
                { "WareCmsUtilityApi_Variable2", "监听变量2" },
            };

            // Disposes the token of any listener left from an earlier start before it is replaced.
            _channelListener?.Token?.Dispose();
            _channelListener = new FlowVariableChannelListener(_logger, _variableDataCache);
            // The channel is named by Key, and only the watched variable names are passed to it.
            _channelListener.CreateChannel(Key, false, TimeSpan.FromSeconds(30), _monitorVariableNames.Keys.ToHashSet());
            _channelListener.TagChanged += OnTagValueChanged;

            await base.StartAsync(serviceProvider).ConfigureAwait(false);
        }

        public override async Task StopAsync(IServiceProvider serviceProvider)
        {
            if (_channelListener != null)
            {
                // Unsubscribing before disposal stops further change events from reaching the
                // handler.
                _channelListener.TagChanged -= OnTagValueChanged;
                _channelListener.Token.Dispose();
                _channelListener = null;
            }
            await base.StopAsync(serviceProvider).ConfigureAwait(false);
        }

        private async void OnTagValueChanged(object? sender, CMS.Unit.RuntimeValue.Abstractions.TagChangedEventArgs e)
        {
            // Keeps only changes to watched names; the null check covers events that arrive before
            // StartAsync has set the dictionary. For example, a batch with Variable1 and one
            // unwatched tag yields one log line and one task.
            var changeds = e.Changeds.Where(x => _monitorVariableNames != null && _monitorVariableNames.ContainsKey(x.Name));
            if (!changeds.Any()) return;

            foreach (var changed in changeds)
            {
                var oldValue = changed.Old?.Value;
                var newValue = changed.New?.Value;
                var traceId = e.TraceId;
                _logger.LogInformation($"{changed.Name} 变量值发生变化，旧值{oldValue}=新值{newValue}，TraceId={traceId}");

                //异步处理
                _ = Task.Run(async () =>
                {
                    // Each watched change starts its own discarded task, so two changes in one
                    // batch run the count and the API call twice, possibly at the same time.
                    await ProcessAsync().ConfigureAwait(false);
                    await ExecuteExternalApiAsync().ConfigureAwait(false);
                });
            }
        }


        private async Task ProcessAsync()
        {
            // A new scope per call supplies scoped services to this singleton, and the fresh unit
            // of work ends when the method returns.
            using var scope = _serviceProvider.CreateScope();
            var unitOfWorkManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
            using var uow = unitOfWorkManager.Begin(requiresNew: true);

            var sampleRepository = scope.ServiceProvider.GetRequiredService<ISampleRepository>();
            var count = await sampleRepository.GetCountAsync().ConfigureAwait(false);
            _logger.LogInformation($"ProcessAsync，Count={count}");
        }

        private async Task ExecuteExternalApiAsync()
        {
            try
            {
                // Failures in resolving the client or in the HTTP call are logged and swallowed,
                // so the background task ends without throwing.
                var api = _serviceProvider.GetRequiredService<IWareCmsUtilityApiExternalApi>();
                await api.CreateAsync(new SampleCreateDto
                {
                    Name = "Sample_Name",
                    Code = "Sample_Code"
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }
    }
}
