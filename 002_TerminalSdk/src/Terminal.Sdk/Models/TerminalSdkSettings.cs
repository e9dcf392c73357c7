/*
 * Settings read by TerminalService. Server is the base of every HTTP URL, TerminalId and
 * ComponentKey name the queue and endpoints, and Attributes seeds the connect attributes.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    public class TerminalSdkSettings
    {
        public string Server { get; set; } = "http://203.0.113.10:5341";
        public Guid TerminalId { get; set; } = Guid.Empty;
        public string ComponentKey { get; set; } = string.Empty;
        public Dictionary<string, string> Attributes { get; set; }
    }
}
