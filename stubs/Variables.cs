// Stand-in for the host's runtime variables (CMS.Unit.RuntimeValue.*, CMS.Extensions.Variable, the flow
// variable channel listener) and for KissUtil's two extensions: only the members that the plug-in calls.
using System.Collections.Concurrent;
using System.Globalization;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CMS.Unit.RuntimeValue.Models
{
    public record VariableValue(object? Value);

    public record VariableData(string Name, VariableValue? Content);
}

namespace CMS.Unit.RuntimeValue.Abstractions
{
    public record TagChange(string Name, VariableValue? Old, VariableValue? New);

    public class TagChangedEventArgs(IReadOnlyList<TagChange> changeds, string traceId) : EventArgs
    {
        public IReadOnlyList<TagChange> Changeds { get; } = changeds;
        public string TraceId { get; } = traceId;
    }

    public interface IVariableDataCache
    {
        event EventHandler<TagChangedEventArgs>? TagChanged;
        VariableValue? GetValue(string name);
        void SetValue(string name, object? value);
    }

    /// <summary>The host's cache of variable values by name; a change raises TagChanged.</summary>
    public class VariableDataCache : IVariableDataCache
    {
        private readonly ConcurrentDictionary<string, VariableValue> _values = new();

        public event EventHandler<TagChangedEventArgs>? TagChanged;

        public VariableValue? GetValue(string name) => _values.GetValueOrDefault(name);

        public void SetValue(string name, object? value)
        {
            var old = GetValue(name);
            if (old != null && Equals(old.Value, value)) return;
            var changed = _values[name] = new VariableValue(value);
            TagChanged?.Invoke(this, new TagChangedEventArgs([new TagChange(name, old, changed)], Guid.NewGuid().ToString("N")));
        }
    }
}

namespace CMS.Plugin.FlowManagement.Abstractions.FlowBusiness
{
    public class FlowVariableChannelListener(ILogger logger, IVariableDataCache variableDataCache)
    {
        public event EventHandler<TagChangedEventArgs>? TagChanged;
        public IDisposable? Token { get; private set; }

        /// <summary>Reports the changes of the named variables. The flag and the period are the host channel's
        /// settings; this stand-in reports each change as it happens.</summary>
        public void CreateChannel(string key, bool readOnStart, TimeSpan period, ISet<string> variableNames)
        {
            EventHandler<TagChangedEventArgs> handler = (sender, e) =>
            {
                var changeds = e.Changeds.Where(x => variableNames.Contains(x.Name)).ToList();
                if (changeds.Count > 0) TagChanged?.Invoke(this, new TagChangedEventArgs(changeds, e.TraceId));
            };
            variableDataCache.TagChanged += handler;
            Token = new DisposeAction(() => variableDataCache.TagChanged -= handler);
            logger.LogInformation("Channel {Key} watches {Names}", key, string.Join(",", variableNames));
        }
    }
}

namespace CMS.Extensions.Variable
{
    public class VariableService(IVariableDataCache variableDataCache)
    {
        public Task<VariableData?> ReadValueAsync(string name) =>
            Task.FromResult<VariableData?>(new VariableData(name, variableDataCache.GetValue(name)));
    }
}

namespace KissUtil.Extensions
{
    public static class ConvertExtensions
    {
        public static string SafeString(this object? value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;

        public static double? ToDoubleOrNull(this string? value) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : null;
    }
}
