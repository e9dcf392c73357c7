using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// Класс создаётся сразу после построения контейнера.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
