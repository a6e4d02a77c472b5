/*
 * Draws a dashed ring that turns with a repeating one-second animation on its RotateTransform
 * while IsActive is true. The constructor starts the spin itself, matching the property's default
 * of true. OnIsActiveChanged sends each later change of IsActive to Spin, which shows and animates
 * the ring or hides it and stops the animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace VALTARA
{
    /// <summary>
    /// A turning mark that shows work in progress while IsActive is true.
    /// </summary>
    public class SpinProgress : UserControl
    {
        /// <summary>
        /// The default is true. WPF calls the callback only when the value changes, so the default
        /// alone never starts the spin.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(SpinProgress), new PropertyMetadata(true, OnIsActiveChanged));

        /// <summary>
        /// The single transform the ring renders through; animating its Angle from 0 to 360 turns
        /// the ring.
        /// </summary>
        private readonly RotateTransform rotation = new RotateTransform();
        private readonly Ellipse mark;

        public SpinProgress()
        {
            this.mark = new Ellipse
            {
                Width = 20,
                Height = 20,
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = this.rotation
            };
            this.Content = this.mark;
            // Needed because the default value of IsActive raises no change callback.
            Spin(true);
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SpinProgress)d).Spin((bool)e.NewValue);
        }

        private void Spin(bool active)
        {
            // Hidden rather than Collapsed keeps the control's space, so the layout around it does
            // not shift.
            this.mark.Visibility = active ? Visibility.Visible : Visibility.Hidden;
            DoubleAnimation turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever };
            // Passing null removes the running animation, and Angle goes back to its base value.
            this.rotation.BeginAnimation(RotateTransform.AngleProperty, active ? turn : null);
        }
    }
}
