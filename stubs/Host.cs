// Stand-in for the host platform (WELDEREX.Plugin, Structing.*, CMS.Project*, CMS.Data.Stressing,
// CMS.DataPersistence*, CMS.Plugin.MesSuite.Abstractions): only the members that the plug-in calls,
// plus the host's own services that the example registers.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Structing.Core;

namespace WELDEREX.Plugin
{
    public abstract class PluginEntry
    {
        public virtual void Register(IRegisteContext context) { }
        public virtual void ConfigureContainer(Autofac.ContainerBuilder builder) { }
        public virtual Task ReadyAsync(IReadyContext context) => Task.CompletedTask;
        public virtual Task AfterReadyAsync(IReadyContext context) => Task.CompletedTask;
    }
}

namespace Structing.Core
{
    public class FeatureCollection : Dictionary<Type, object> { }

    public interface IRegisteContext
    {
        IServiceCollection Services { get; }
        FeatureCollection Features { get; }
    }

    public interface IReadyContext : IServiceProvider
    {
        IServiceProvider Provider { get; }
        FeatureCollection Features { get; }
    }

    public record RegisteContext(IServiceCollection Services, FeatureCollection Features) : IRegisteContext;

    public record ReadyContext(IServiceProvider Provider, FeatureCollection Features) : IReadyContext
    {
        public object? GetService(Type serviceType) => Provider.GetService(serviceType);
    }
}

namespace Structing.Web
{
    public static class ConfigurationFeatureExtensions
    {
        public static IConfiguration GetConfiguration(this FeatureCollection features) => (IConfiguration)features[typeof(IConfiguration)];
    }
}

namespace Structing.AspNetCore
{
    /// <summary>The host adds the controllers of the marked entry's assembly to MVC.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EnableApplicationPartAttribute : Attribute { }

    public static class ApplicationBuilderFeatureExtensions
    {
        public static IApplicationBuilder GetApplicationBuilder(this FeatureCollection features) => (IApplicationBuilder)features[typeof(IApplicationBuilder)];
    }
}

namespace CMS.Plugin
{
    public record Project(CMS.Project.ProjectInfo Info);
}

namespace CMS.Project
{
    public record ProjectInfo(string Id);

    public enum ProjectServiceState { Stopped, Running }

    public abstract class BaseProjectService : Abstractions.IProjectService
    {
        public abstract string Key { get; }
        public abstract string Description { get; }
        public abstract bool AuthRequired { get; }
        public ProjectServiceState State { get; private set; }

        public virtual Task StartAsync(IServiceProvider serviceProvider)
        {
            State = ProjectServiceState.Running;
            return Task.CompletedTask;
        }

        public virtual Task StopAsync(IServiceProvider serviceProvider)
        {
            State = ProjectServiceState.Stopped;
            return Task.CompletedTask;
        }
    }
}

namespace CMS.Project.Abstractions
{
    public interface IProjectService
    {
        Task StartAsync(IServiceProvider serviceProvider);
        Task StopAsync(IServiceProvider serviceProvider);
    }

    public interface IProjectRuntimeMigrator
    {
        Task UpgradeAsync(CMS.Plugin.Project project, IServiceProvider serviceProvider);
    }

    public interface IProjectAccessor
    {
        Task<CMS.Plugin.Project> GetProjectAsync(CancellationToken cancellationToken);
    }

    /// <summary>The host's accessor of the project that is open.</summary>
    public class ProjectAccessor(CMS.Plugin.Project project) : IProjectAccessor
    {
        public Task<CMS.Plugin.Project> GetProjectAsync(CancellationToken cancellationToken) => Task.FromResult(project);
    }
}

namespace CMS.Data.Stressing
{
    public static class KnowsDbCode
    {
        public static bool IsMysql(string code) => string.Equals(code, "mysql", StringComparison.OrdinalIgnoreCase);
        public static bool IsSqlServer(string code) => string.Equals(code, "sqlserver", StringComparison.OrdinalIgnoreCase);
        public static bool IsPostgreSql(string code) => string.Equals(code, "postgresql", StringComparison.OrdinalIgnoreCase);
    }
}

namespace CMS.DataPersistence
{
    public interface IDataRuntimeConfig
    {
        string ConnectionString { get; }
    }

    /// <summary>The host's runtime data settings: the connection string named Default.</summary>
    public class DataRuntimeConfig(IConfiguration configuration) : IDataRuntimeConfig
    {
        public string ConnectionString => configuration.GetConnectionString("Default")!;
    }
}

namespace CMS.DataPersistence.Data
{
    public interface IEFDataProvider
    {
        string ConnectionString { get; }
        string MigrationsHistoryTable { get; }
    }

    public class DefaultEFDataProvider(string name, string migrationsHistoryTable, string migrationsKey, IDataRuntimeConfig runtimeConfig) : IEFDataProvider
    {
        public string ConnectionString => runtimeConfig.ConnectionString;
        public string MigrationsHistoryTable => migrationsHistoryTable;
    }
}

namespace CMS.Plugin.MesSuite.Abstractions
{
    public static class CMSPluginMesSuiteOptions
    {
        /// <summary>The host appends its configured database suffix; none is configured here.</summary>
        public static string GetDatabaseSuffix(string name) => name;
    }

    public static class Consts
    {
        public static class SectionName
        {
            public const string DatabaseType = "DatabaseType";
        }
    }
}
