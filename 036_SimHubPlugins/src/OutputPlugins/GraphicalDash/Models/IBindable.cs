using System.Collections.Generic;
using System.Reflection;
using FastMember;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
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
