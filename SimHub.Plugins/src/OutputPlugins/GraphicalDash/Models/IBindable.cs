/*
 * Contract for a dash item that carries bindings: two BindingDictionnary sets, Bindings and
 * BindingsFast, visibility and repetition bindings, per-property get and set by name, the
 * PropertyInfo list of bindable properties, a FastMember TypeAccessor, the owning Dashboard and
 * its layer repeat context.
 */
using FastMember;
using System.Collections.Generic;
using System.Reflection;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// Item can be bound
    /// </summary>
    public interface IBindable
    {
        LayerRepeatContext RepeatContext { get; set; }

        BindingDictionnary Bindings { get; }

        BindingDictionnary BindingsFast { get; }

        DashboardBindingData VisibilityBinding { get; }

        DashboardBindingData RepetitionsBinding { get; }
       List<PropertyInfo> BindableProperties { get; set; }

        TypeAccessor Accessor { get; set; }

        Dashboard Owner { get; set; }  

        DashboardBindingData GetBinding(string propertyName);

        void SetBinding(string propertyName, DashboardBindingData data);
    }
}
