/*
 * A templated control that shows a color swatch for an LED model, with optional text. Clicking the
 * template's ellipse either runs the model's own click action or opens a color picker whose
 * palette merges the default colors with the colors of every model in LedModels. While the picker
 * is open, each color change previews live on the selected model and, when chosen, on all models.
 * Cancelling restores every model in LedModels from a snapshot taken before the dialog opened.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    [ContentProperty("Text")]
    public class DefaultButtonColor : Control
    {

        public static readonly DependencyProperty DefaultLedModelProperty;
        public static readonly DependencyProperty ShowTextProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty DefaultColorProperty;
        public static readonly DependencyProperty DefaultColorsProperty;

        public static readonly DependencyProperty LedModelsProperty;

        static DefaultButtonColor()
        {
            // Metadata defaults are shared, so every control that never sets DefaultLedModel edits
            // this same red model instance.
            DefaultLedModelProperty = DependencyProperty.Register("DefaultLedModel", typeof(DefaultLedModel), typeof(DefaultButtonColor), new PropertyMetadata(new DefaultLedModel() { Color = Colors.Red }));
            ShowTextProperty = DependencyProperty.Register("ShowText", typeof(bool), typeof(DefaultButtonColor), new PropertyMetadata(true));
            // Text is the content property, so text written between the control's tags in markup
            // sets it.
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DefaultButtonColor), new PropertyMetadata("10"));
            DefaultColorProperty = DependencyProperty.Register("DefaultColor", typeof(System.Drawing.Color), typeof(DefaultButtonColor), new PropertyMetadata(System.Drawing.Color.Black));
            DefaultColorsProperty = DependencyProperty.Register("DefaultColors", typeof(IEnumerable<System.Drawing.Color>), typeof(DefaultButtonColor), new PropertyMetadata(null));
            LedModelsProperty = DependencyProperty.Register("LedModels", typeof(List<DefaultLedModel>), typeof(DefaultButtonColor), new PropertyMetadata(null));
            // Points the default style lookup at this type, so the theme supplies the template
            // that must contain the element named mainEllipse.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultButtonColor), new FrameworkPropertyMetadata(typeof(DefaultButtonColor)));
        }

        public System.Drawing.Color DefaultColor
        {
            get
            {
                return (System.Drawing.Color)GetValue(DefaultColorProperty);
            }

            set
            {
                SetValue(DefaultColorProperty, value);
            }
        }

        public IEnumerable<System.Drawing.Color> DefaultColors
        {
            get
            {
                return (IEnumerable<System.Drawing.Color>)GetValue(DefaultColorsProperty);
            }

            set
            {
                SetValue(DefaultColorsProperty, value);
            }
        }

        public DefaultLedModel DefaultLedModel
        {
            get
            {
                return (DefaultLedModel)GetValue(DefaultLedModelProperty);
            }

            set
            {
                SetValue(DefaultLedModelProperty, value);
            }
        }

        public List<DefaultLedModel> LedModels
        {
            get
            {
                return (List<DefaultLedModel>)GetValue(LedModelsProperty);
            }

            set
            {
                SetValue(LedModelsProperty, value);
            }
        }

        public bool ShowText
        {
            get
            {
                return (bool)GetValue(ShowTextProperty);
            }

            set
            {
                SetValue(ShowTextProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must provide a UIElement named mainEllipse, because the handler is
            // attached without a null check.
            var ellipse = GetTemplateChild("mainEllipse") as UIElement;
            ellipse.MouseUp += Ellipse_MouseUp;
        }

        protected void Ellipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A model with its own click action takes precedence, and the picker is not opened.
            if (this.DefaultLedModel.HasOnclick)
            {
                this.DefaultLedModel.InvokeOnClick();
                e.Handled = true;
                return;
            }
            var ldg = new DefaultButtonColorDialog();
            ldg.SelectedColor = this.DefaultLedModel.Color;

            // DefaultColors and LedModels must both be set. Example: defaults Black, Red plus
            // models Red, Green give Black, Red, Red, Green, and Distinct keeps first occurrences,
            // giving Black, Red, Green.
            var colorList = DefaultColors.Select(i => i.ToMediaColor()).ToList();
            colorList.AddRange(LedModels.Select(i => i.Color));
            ldg.CustomPalette = colorList.Distinct().ToList();

            // Snapshot by position in LedModels, used to undo previews; it relies on the list
            // keeping its order and size while the dialog is open.
            var oldColors = LedModels.Select(i => i.Color).ToList();
            ldg.SelectedColorChanged += (s2, e2) =>
            {
                this.DefaultLedModel.Color = ldg.SelectedColor;
                if (ldg.ApplyToAllButtons)
                {
                    foreach (var i in LedModels)
                    {
                        i.Color = ldg.SelectedColor;
                    }
                }
                else
                {
                    // Without apply-to-all, every other model goes back to its snapshot color, so
                    // turning the option off undoes an earlier broadcast. The index j advances
                    // even for the selected model to stay aligned with the snapshot.
                    int j = 0;
                    foreach (var i in LedModels)
                    {
                        if (i != this.DefaultLedModel)
                        {
                            i.Color = oldColors[j];
                        }
                        j++;
                    }
                }
            };
            ldg.ShowDialogWindow(this, delegate
            {
                // On OK only the selected model is written; colors that apply-to-all pushed to
                // other models during preview stay as they are.
                if (ldg.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    this.DefaultLedModel.Color = ldg.SelectedColor;
                }
                else
                {

                    // On any other result every model in LedModels returns to its snapshot color,
                    // including the selected one when it is in that list.
                    int j = 0;
                    foreach (var i in LedModels)
                    {
                        i.Color = oldColors[j++];
                    }
                }

            });


            // Marking the event handled stops the mouse-up from bubbling to parent elements.
            e.Handled = true;
        }
    }
}
