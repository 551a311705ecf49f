/*
 * Contracts a dashboard control exposes to behaviors: the shared IDashControl members for naming,
 * behavior assignment and change notification, plus the setters that text and gauge behaviors push
 * values through.
 */
using GameReaderCommon;
using System;
using System.Windows.Media;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    public interface IDashControl
    {
        bool GetIsBehaviorControlled(string propertyName);

        DashControlBehaviorBase Behavior { get; set; }

        event EventHandler BehaviorDefinitionChanged;

        void NotifyDashControlBehaviorDefinitionChanged();

        void SetName(string name);

        void RestoreOriginalName();
        void RestoreOriginalEditorValues();
    }

    /// <summary>
    /// Colors are WPF System.Windows.Media colors.
    /// </summary>
    public interface ITextItem : IDashControl
    {
        void SetTextColor(Color color);
        void SetBackgroundColor(Color color);
        void SetText(string value);
    }


    public interface IGaugeItem : IDashControl
    {
        void SetMaximum(double maximum);
        void SetMinimum(double minimum);
        void SetValue(double value);
    }
}
