/*
 * Provides shared entrance and fade animations. Setting the attached Enabled property to true
 * hooks visibility changes, so each time the element becomes visible Enter fades it from 0 to 1
 * over 200 ms while sliding it up 10 pixels over 240 ms. Fade animates opacity toward a target,
 * and both skip animation when client-area animation is off.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CalmeLio.Services;

/// <summary>Small shared motion language for overlays and buffering screens.</summary>
public static class Motion
{
    public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
        "Enabled",
        typeof(bool),
        typeof(Motion),
        new PropertyMetadata(false, OnEnabled));

    public static bool GetEnabled(DependencyObject target) => (bool)target.GetValue(EnabledProperty);
    public static void SetEnabled(DependencyObject target, bool value) => target.SetValue(EnabledProperty, value);

    private static void OnEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only FrameworkElements expose IsVisibleChanged, so the property has no effect on other
        // objects.
        if (d is not FrameworkElement element) return;
        if ((bool)e.NewValue)
        {
            element.IsVisibleChanged += OnVisible;
        }
        else
        {
            element.IsVisibleChanged -= OnVisible;
        }
    }

    private static void OnVisible(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Becoming hidden does nothing; only the change to visible replays the entrance.
        if ((bool)e.NewValue) Enter((FrameworkElement)sender);
    }

    public static void Enter(FrameworkElement element)
    {
        if (!SystemParameters.ClientAreaAnimation) return;
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        element.BeginAnimation(UIElement.OpacityProperty,
            new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)) { EasingFunction = ease });
        // Any other RenderTransform on the element is replaced so the slide has a
        // TranslateTransform to drive.
        if (element.RenderTransform is not TranslateTransform)
            element.RenderTransform = new TranslateTransform();
        ((TranslateTransform)element.RenderTransform).BeginAnimation(TranslateTransform.YProperty,
            new DoubleAnimation(10, 0, TimeSpan.FromMilliseconds(240)) { EasingFunction = ease });
    }

    public static void Fade(UIElement element, double opacity, int milliseconds = 160)
    {
        if (!SystemParameters.ClientAreaAnimation)
        {
            // A running animation must be cleared first, since its held value would otherwise
            // override the direct assignment below.
            element.BeginAnimation(UIElement.OpacityProperty, null);
            element.Opacity = opacity;
            return;
        }
        // With no From value the fade starts at the current opacity, so an interrupted fade
        // continues without a jump.
        element.BeginAnimation(UIElement.OpacityProperty,
            new DoubleAnimation(opacity, TimeSpan.FromMilliseconds(milliseconds))
                { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
    }
}
