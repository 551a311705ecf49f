/*
 * Shows Data through OptionalTemplate only when Data is an instance of DataType, and otherwise
 * empties both Content and ContentTemplate. All three dependency properties share one change
 * callback, so setting any of them re-runs Apply, and the outcome does not depend on the order in
 * which XAML assigns them. In the designer the type test is skipped, so the template always
 * renders there.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.Styles;

/// <summary>
/// Markup written inside the element becomes OptionalTemplate rather than Content, because Apply
/// overwrites Content itself.
/// </summary>
[ContentProperty("OptionalTemplate")]
public class SHConditionalTypeContent : ContentControl {
    public static readonly DependencyProperty OptionalTemplateProperty =
        DependencyProperty.Register(nameof(OptionalTemplate), typeof(DataTemplate), typeof(SHConditionalTypeContent),
            new PropertyMetadata(null, changed));

    public static readonly DependencyProperty DataTypeProperty = DependencyProperty.Register(nameof(DataType),
        typeof(Type), typeof(SHConditionalTypeContent), new PropertyMetadata(null, changed));

    public static readonly DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data), typeof(object),
        typeof(SHConditionalTypeContent), new PropertyMetadata(null, changed));

    public DataTemplate OptionalTemplate
    {
        get => (DataTemplate)GetValue(OptionalTemplateProperty);
        set => SetValue(OptionalTemplateProperty, value);
    }

    public Type DataType
    {
        get => (Type)GetValue(DataTypeProperty);
        set => SetValue(DataTypeProperty, value);
    }

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SHConditionalTypeContent)d).Apply();
    }

    private void Apply()
    {
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            ContentTemplate = OptionalTemplate;
            Content = Data;
        }
        else if (Data != null && DataType != null && DataType.IsAssignableFrom(Data.GetType()))
        {
            ContentTemplate = OptionalTemplate;
            Content = Data;
        }
        else
        {
            // A null Data, a null DataType or a type mismatch all end here, which also drops any
            // content shown before.
            ContentTemplate = null;
            Content = null;
        }
    }
}
