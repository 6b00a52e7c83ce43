using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;

public class CMSPluginDbContext(DbContextOptions<CMSPluginDbContext> options) : DbContext(options)
{
    public DbSet<Sample> Samples { get; set; } = null!;

    /// <summary>
    /// One migration serves all three providers, so there is no provider's model snapshot to compare with.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.ConfigureWarnings(x => x.Ignore(RelationalEventId.PendingModelChangesWarning));

    protected override void OnModelCreating(ModelBuilder modelBuilder) =>
        modelBuilder.Entity<Sample>(x =>
        {
            x.Property(p => p.Name).HasMaxLength(128);
            x.Property(p => p.Code).HasMaxLength(128);
        });
}
