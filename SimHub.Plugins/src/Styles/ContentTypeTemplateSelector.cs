/*
 * Chooses a WPF data template for each item: string items get StringTemplate, and every other
 * item, null included, gets DefaultTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class ContentTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate DefaultTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item fails this type test, so it falls through to DefaultTemplate.
            if (item is String)
                return StringTemplate;
            else
                return DefaultTemplate;
        }
    }
}
