/*
 * Counts the plug-in's samples in the database; each filter applies only when its argument is
 * given, so ("a", null) counts every sample named a whatever its code.
 */
using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;

public class SampleRepository(CMSPluginDbContext dbContext) : ISampleRepository, ITransientDependency
{
    public Task<long> GetCountAsync(string? name = null, string? code = null) =>
        dbContext.Samples.Where(x => (name == null || x.Name == name) && (code == null || x.Code == code)).LongCountAsync();
}
