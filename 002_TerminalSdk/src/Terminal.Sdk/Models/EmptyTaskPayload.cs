// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    /// <summary>
    /// Tasks without payload (with out params)
    /// </summary>
    public class EmptyTaskPayload {}
}
