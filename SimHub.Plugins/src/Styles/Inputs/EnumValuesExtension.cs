// Written for SimHub.Plugins: {inputs:EnumValues {x:Type T}}, the choices of an enum-bound ComboBox in
// CustomSupportedGameManagerConfigurationUI.xaml; no file declared it.
using System;
using System.Windows.Markup;

namespace SimHub.Plugins.Styles.Inputs
{
    /// <summary>
    /// The values of an enum type.
    /// </summary>
    public class EnumValuesExtension : MarkupExtension
    {
        public EnumValuesExtension(Type enumType)
        {
            EnumType = enumType;
        }

        [ConstructorArgument("enumType")]
        public Type EnumType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => Enum.GetValues(EnumType);
    }
}
