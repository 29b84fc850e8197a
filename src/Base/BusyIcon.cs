/*
 * A 32 by 32 ring whose stroke fades from steel blue to transparent, so turning it reads as a
 * spinner. The visibility handler starts the rotation when the control is shown and stops it when
 * it is hidden, so nothing animates while it is out of sight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace NORLEVEL
{
    /// <summary>
    /// A ring that turns while it is visible, shown while a window waits for the AMC service.
    /// </summary>
    public class BusyIcon : UserControl
    {
        private readonly RotateTransform rotation = new RotateTransform();
        private readonly DoubleAnimation spin = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever };

        public BusyIcon()
        {
            Width = 32;
            Height = 32;
            // The ellipse shares the rotation field, and its transform origin is its centre, so it
            // turns in place.
            Content = new Ellipse
            {
                StrokeThickness = 4,
                Stroke = new LinearGradientBrush(Colors.SteelBlue, Colors.Transparent, 0),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotation
            };
            IsVisibleChanged += BusyIcon_IsVisibleChanged;
        }

        private void BusyIcon_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Passing null removes the animation, so the angle falls back to 0 and the ring stops.
            rotation.BeginAnimation(RotateTransform.AngleProperty, IsVisible ? spin : null);
        }
    }
}
