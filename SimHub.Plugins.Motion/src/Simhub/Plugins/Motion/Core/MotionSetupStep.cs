/*
 * A StackPanel that shows or hides itself as one setup step. Each instance holds a fixed
 * StepOrder. CurrentSetupStep is an inherited value, so setting it once on an ancestor reaches
 * every nested step, and each step then collapses unless it matches.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Core
{
    public class MotionSetupStep : StackPanel
    {
        public static readonly DependencyProperty StepOrderProperty = DependencyProperty.Register("StepOrder", typeof(int), typeof(MotionSetupStep), new PropertyMetadata(-1));

        /// <summary>
        /// Inherits makes a value set on a parent element reach nested steps, and the callback runs
        /// on each step that receives it. Changing StepOrder alone does not update visibility.
        /// </summary>
        public static readonly DependencyProperty CurrentSetupStepProperty = DependencyProperty.Register("CurrentSetupStep", typeof(int), typeof(MotionSetupStep), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(changed)));

        public int StepOrder
        {
            get
            {
                return (int)GetValue(StepOrderProperty);
            }
            set
            {
                SetValue(StepOrderProperty, value);
            }
        }

        public int CurrentSetupStep
        {
            get
            {
                return (int)GetValue(CurrentSetupStepProperty);
            }
            set
            {
                SetValue(CurrentSetupStepProperty, value);
            }
        }


        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MotionSetupStep self = d as MotionSetupStep;
            if (self == null)
            {
                return;
            }
            // A CurrentSetupStep of -1, the default, shows every step. With CurrentSetupStep 2,
            // the step whose StepOrder is 2 is Visible, while steps 1 and 3 are Collapsed and take
            // no layout space.
            self.Visibility = self.CurrentSetupStep is -1 || self.StepOrder == self.CurrentSetupStep ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
