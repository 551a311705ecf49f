/*
 * Carries a message to event handlers in two parallel forms, one for PluginMessage and one for
 * EventMessage. Each carries a title, a text value and an optional numeric reading with an
 * optional range. Everything is fixed at construction except the internal ShownDate, which starts
 * null. PluginMessages holds two PluginMessage instances that only this assembly can assign.
 */
using System;
using System.Windows;

namespace SimHub.Plugins
{
    public class PluginMessageEventArgs : EventArgs
    {
        internal DateTime? ShownDate;
        public PluginMessageEventArgs(string messageTitle,string Value, PluginMessage message, double? currentValue, double? minValue, double? maxValue)
        {
            MessageTitle = messageTitle;
            // The parameter shares the property's name, so this. is required; without it the
            // parameter would be assigned to itself and Value would stay null.
            this.Value = Value;
            Message = message;
            CurrentValue = currentValue;
            MinValue = minValue;
            MaxValue = maxValue;
        }
        public string MessageTitle { get; }

        public string Value { get; }
        public PluginMessage Message { get; }
        /// <summary>
        /// Any of the three numbers may be null, and nothing here checks that CurrentValue lies
        /// between MinValue and MaxValue.
        /// </summary>
        public double? CurrentValue { get; }
        public double? MinValue { get; }
        public double? MaxValue { get; }
    }

    public class EventMessageEventArgs : EventArgs
    {
        internal DateTime? ShownDate;
        public EventMessageEventArgs(string messageTitle, string Value, EventMessage message, double? currentValue, double? minValue, double? maxValue)
        {
            MessageTitle = messageTitle;
            this.Value = Value;
            Message = message;
            CurrentValue = currentValue;
            MinValue = minValue;
            MaxValue = maxValue;
        }
        public string MessageTitle { get; }

        public string Value { get; }
        public EventMessage Message { get; }
        public double? CurrentValue { get; }
        public double? MinValue { get; }
        public double? MaxValue { get; }
    }

    /// <summary>
    /// Cached list of messages 
    /// </summary>
    internal class PluginMessages
    {
        public PluginMessage RedlineChanged { get; internal set; }
        public PluginMessage LowFuelAlertLevel { get; internal set; }
    }
}
