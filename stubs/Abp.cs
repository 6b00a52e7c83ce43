// Stand-in for the ABP packages that no registry serves here (BackgroundJobs, BackgroundWorkers, Threading,
// Uow, EventBus, AspNetCore) and for the host's ABP extensions (CMS.Extensions.Abp*): only the members that
// the plug-in calls. The classes that ABP registers sit in this assembly beside CMSPluginAbpModule.
using System.Reflection;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.Threading;

namespace Volo.Abp.BackgroundJobs
{
    public abstract class BackgroundJob<TArgs>
    {
        public abstract void Execute(TArgs args);
    }

    public class AbpBackgroundJobOptions
    {
        /// <summary>Job types by their argument type.</summary>
        public Dictionary<Type, Type> Jobs { get; } = new();

        public void AddJob<TJob>() => Jobs[typeof(TJob).BaseType!.GetGenericArguments()[0]] = typeof(TJob);
    }
}

namespace Volo.Abp.Threading
{
    public class AbpAsyncTimer : ITransientDependency
    {
        public Func<AbpAsyncTimer, Task> Elapsed { get; set; } = _ => Task.CompletedTask;
        public int Period { get; set; }
        public bool RunOnStart { get; set; }

        /// <summary>
        /// This stub's loop has no way to stop, and an exception thrown by Elapsed silently ends
        /// it, whereas ABP's timer has Stop, logs such exceptions and keeps running.
        /// </summary>
        public void Start() => Task.Run(async () =>
        {
            if (!RunOnStart) await Task.Delay(Period);
            while (true)
            {
                await Elapsed(this);
                await Task.Delay(Period);
            }
        });
    }
}

namespace Volo.Abp.BackgroundWorkers
{
    public interface IBackgroundWorker : ISingletonDependency
    {
        Task StartAsync();
    }

    public class PeriodicBackgroundWorkerContext(IServiceProvider serviceProvider)
    {
        public IServiceProvider ServiceProvider { get; } = serviceProvider;
    }

    public abstract class AsyncPeriodicBackgroundWorkerBase(AbpAsyncTimer timer, IServiceScopeFactory serviceScopeFactory) : IBackgroundWorker
    {
        public AbpAsyncTimer Timer { get; } = timer;

        public Task StartAsync()
        {
            Timer.Elapsed = RunAsync;
            Timer.Start();
            return Task.CompletedTask;
        }

        private async Task RunAsync(AbpAsyncTimer timer)
        {
            using var scope = serviceScopeFactory.CreateScope();
            var logger = scope.ServiceProvider.GetRequiredService<ILogger<AsyncPeriodicBackgroundWorkerBase>>();
            try
            {
                await DoWorkAsync(new PeriodicBackgroundWorkerContext(scope.ServiceProvider));
                logger.LogInformation("{Worker} ran", GetType().Name);
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
            }
        }

        protected abstract Task DoWorkAsync(PeriodicBackgroundWorkerContext workerContext);
    }

    public interface IBackgroundWorkerManager
    {
        Task AddAsync(IBackgroundWorker worker);
    }

    public class BackgroundWorkerManager : IBackgroundWorkerManager, ISingletonDependency
    {
        /// <summary>
        /// Starts the worker at once and keeps no list of workers, unlike ABP's manager, which
        /// tracks them and stops them when it stops.
        /// </summary>
        public Task AddAsync(IBackgroundWorker worker) => worker.StartAsync();
    }
}

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork : IDisposable { }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Begin(bool requiresNew = false);
    }

    /// <summary>Plain stand-in: each caller's DbContext lives in its own service scope, so a unit of work
    /// holds no transaction of its own here.</summary>
    public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
    {
        public IUnitOfWork Begin(bool requiresNew = false) => new UnitOfWork();

        private class UnitOfWork : IUnitOfWork
        {
            public void Dispose() { }
        }
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class AbpApplicationBuilderExtensions
    {
        /// <summary>
        /// Only initializes the application; ABP's version also stores the builder in its object
        /// accessor and links shutdown to the host's lifetime.
        /// </summary>
        public static Task InitializeApplicationAsync(this IApplicationBuilder app) =>
            app.ApplicationServices.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.ApplicationServices);
    }
}

namespace CMS.Extensions.Abp.Autofac.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static void Populate(this ContainerBuilder builder, IServiceCollection services) =>
            global::Autofac.Extensions.DependencyInjection.AutofacRegistration.Populate(builder, services);
    }
}

namespace CMS.Extensions.Abp
{
    public class CMSPluginAbpModule : AbpModule { }

    public abstract class AbpStartupModule : AbpModule
    {
        public virtual Assembly[] GetSharedAssemblies() => [typeof(AbpStartupModule).Assembly];
    }
}

namespace CMS.Extensions.Abp.AspNetCore
{
    public class CMSPluginAbpAspNetCoreModule : AbpModule { }
}

namespace CMS.Extensions.Abp.AspNetCore.Mvc.Filters
{
    public class CMSLanguageFilter : IAsyncActionFilter
    {
        public Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next) => next();
    }

    public class CMSUowActionFilter : IAsyncActionFilter
    {
        public Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next) => next();
    }

    public class CMSAuditActionFilter(ILogger<CMSAuditActionFilter> logger) : IAsyncActionFilter
    {
        public Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            logger.LogInformation("Action {Action}", context.ActionDescriptor.DisplayName);
            return next();
        }
    }

    public class CMSExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            context.Result = new ObjectResult(new { error = new { message = context.Exception.Message } }) { StatusCode = 500 };
            context.ExceptionHandled = true;
        }
    }
}
