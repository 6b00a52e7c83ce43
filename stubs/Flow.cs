// Stand-in for the host's flow and MES types (WELDEREX.Flow.Kernel, CMS.Plugin.FlowManagement, MesSuite,
// Order, Process and Trace models): only the members that the plug-in calls.
using CMS.Plugin.FlowManagement.Abstractions.Models;
using CMS.Plugin.MesSuite.Abstractions.Models;

namespace WELDEREX.Flow.Kernel
{
    public class Activity
    {
        public string? Name { get; set; }
    }

    public class ProcessflowEventArgs : EventArgs
    {
        public FlowItemCollection DataItems { get; } = new();
    }
}

namespace CMS.Plugin.FlowManagement.Abstractions
{
    public interface IFlowProcessor
    {
        Task OnEnterAsync(FlowProcessor flowProcessor, object sender, EventArgs args);
        Task OnExecuteAsync(FlowProcessor flowProcessor, object sender, EventArgs args);
        Task OnExitAsync(FlowProcessor flowProcessor, object sender, EventArgs args);
    }
}

namespace CMS.Plugin.FlowManagement.Abstractions.Models
{
    public class FlowProcessor
    {
        public string? ProcName { get; set; }
    }
}

namespace CMS.Plugin.MesSuite.Abstractions.Events
{
    public class ProcessFlowEto
    {
        public string? Activity { get; set; }
        public FlowItemCollection FlowItems { get; set; } = new();
    }
}

namespace CMS.Plugin.MesSuite.Abstractions.Models
{
    /// <summary>Flow items by name; an item that isn't there reads as null.</summary>
    public class FlowItemCollection : Dictionary<string, object?>
    {
        public const string SerialNumber = nameof(SerialNumber);

        /// <summary>
        /// The indexer is hidden, not overridden, so a read through a Dictionary reference still
        /// throws on a missing key.
        /// </summary>
        public new object? this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }

        public object? ApplicationData => this[nameof(ApplicationData)];
    }
}

namespace CMS.Plugin.ProcessManagement.Abstractions.Models
{
    public class ProcessModel { }

    public class AssociationProductModel { }
}

namespace CMS.Plugin.OrderManagement.Abstractions.Models
{
    public class OrderModel { }
}

namespace CMS.Plugin.TraceManagement.Abstractions.Models.Traces
{
    public class TraceModel { }
}
