/*
 * Background job and its argument type. ABP calls Execute with a WareCmsUtilityApiArgs instance,
 * and the job counts sample rows inside a new unit of work. It then logs that count together with
 * the subject and body it received.
 */
using Microsoft.Extensions.Logging;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;
using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;

namespace CMS.Plugin.WareCmsUtilityApi.Jobs
{
    public class WareCmsUtilityApiArgs
    {
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// Transient, so each job run receives new repository and unit-of-work manager instances from
    /// the container.
    /// </summary>
    public class WareCmsUtilityApiJob : BackgroundJob<WareCmsUtilityApiArgs>, ITransientDependency
    {
        private readonly ILogger<WareCmsUtilityApiJob> _logger;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly ISampleRepository _sampleRepository;

        public WareCmsUtilityApiJob(ILogger<WareCmsUtilityApiJob> logger,
         IUnitOfWorkManager unitOfWorkManager,
         ISampleRepository sampleRepository)
        {
            _logger = logger;
            _unitOfWorkManager = unitOfWorkManager;
            _sampleRepository = sampleRepository;
        }
        public override void Execute(WareCmsUtilityApiArgs args)
        {
            using var uow = _unitOfWorkManager.Begin(requiresNew: true);
            // Execute is synchronous, so the async count is blocked on; GetAwaiter().GetResult()
            // rethrows the original exception rather than wrapping it in an AggregateException.
            var count = _sampleRepository.GetCountAsync().GetAwaiter().GetResult();
            _logger.LogInformation($"WareCmsUtilityApiJob Execute，Subject={args.Subject}，Body={args.Body}，Count={count}");
        }
    }
}
