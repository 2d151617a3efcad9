/*
 * Extension method that animates a ProgressBar's Value toward a target rather than setting it
 * directly. It takes half a second when the target equals Maximum and ten seconds otherwise.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace EvreRix.View
{
    /// <summary>
    /// Сплавный показ прогресса
    /// </summary>
    public static class ProgressbarHelper
    {
        public static void SetPercent(this ProgressBar progressBar, double percentage)
        {
            // The comparison is exact: 99.999 against a Maximum of 100 still uses the ten-second
            // animation.
            var animation = percentage == progressBar.Maximum ? new DoubleAnimation(percentage, TimeSpan.FromSeconds(0.5)) : new DoubleAnimation(percentage, TimeSpan.FromSeconds(10));
            progressBar.BeginAnimation(RangeBase.ValueProperty, animation);
        }
    }
}
