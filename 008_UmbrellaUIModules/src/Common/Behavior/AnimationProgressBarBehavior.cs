/*
 * Smooths ProgressBar changes by animating Value from the old to the new value over 0.3 seconds.
 * FillBehavior.Stop returns Value to its base value when the animation ends.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System;

namespace UmbrellaUIModules.Common.Behavior;
public class AnimationProgressBarBehavior : Behavior<ProgressBar>
{
    private bool _isAnimating = false;

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.ValueChanged += ProgressBar_ValueChanged;
    }

    private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // The animation itself raises ValueChanged on every frame, and this flag stops those
        // events from starting new animations. A real change that arrives mid-animation is
        // therefore not animated.
        if (_isAnimating)
            return;

        if (sender is not ProgressBar progressBar)
            return;

        _isAnimating = true;

        var range_animation = new DoubleAnimation(e.OldValue, e.NewValue, new Duration(TimeSpan.FromSeconds(0.3)), FillBehavior.Stop) { EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut } };
        // Clearing the flag on completion re-enables animation for the next change.
        range_animation.Completed += (_, __) => this._isAnimating = false;
        progressBar.BeginAnimation(ProgressBar.ValueProperty, range_animation);

        e.Handled = true;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.ValueChanged -= ProgressBar_ValueChanged;
    }
}
