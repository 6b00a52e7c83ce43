namespace CMS.Plugin.WareCmsUtilityApi.Domain.Samples;

public class Sample
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Code { get; set; }
}

public interface ISampleRepository
{
    /// <summary>
    /// Counts the samples with this name and code; a null argument matches every sample.
    /// </summary>
    Task<long> GetCountAsync(string? name = null, string? code = null);
}
