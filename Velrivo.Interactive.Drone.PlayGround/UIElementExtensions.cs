using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Velrivo.Interactive.Drone.Extensions
{
    /// <summary>
    /// Effects for the PlayGround's elements.
    /// </summary>
    public static class UIElementExtensions
    {
        /// <summary>
        /// Shows a glow around the element that fades out within a second.
        /// </summary>
        public static void ShowOuterGlow(this UIElement element)
        {
            DropShadowEffect glow = new DropShadowEffect();
            glow.Color = Colors.White;
            glow.ShadowDepth = 0;
            glow.BlurRadius = 20;
            element.Effect = glow;
            glow.BeginAnimation(DropShadowEffect.OpacityProperty, new DoubleAnimation(1, 0, TimeSpan.FromSeconds(1)));
        }
    }
}
