/*
 * Animates a FrameworkElement between an open state at the behavior's Width and a closed state at
 * zero width. When the element raises Initialized, it snaps to the current IsOpen state with zero
 * duration, and later IsOpen changes animate over 0.3 seconds. Each change starts width, opacity
 * and visibility animations together. Visibility becomes Visible at once on open, and becomes
 * Hidden only after the close animation's duration has passed.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Media.Animation;
using System;

namespace UmbrellaUIModules.Common.Behavior;
public class AnimationOpenCloseFrameworkBehavior : Behavior<FrameworkElement>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        // The first state is applied here rather than in OnOpenChanged, because OnOpenChanged
        // ignores changes made before the behavior has an AssociatedObject.
        this.AssociatedObject.Initialized += this.OnInitialized;
    }

    protected override void OnDetaching()
    {
        this.AssociatedObject.Initialized -= this.OnInitialized;
        base.OnDetaching();
    }

    private void OnInitialized(object? sender, EventArgs e)
    {
        // A zero duration makes the element start in its bound state without a visible transition.
        ChangeOpenState(this, this.IsOpen, TimeSpan.FromSeconds(0));
    }

    public static readonly DependencyProperty WidthProperty
        = DependencyProperty.Register(nameof(Width), typeof(double), typeof(AnimationOpenCloseFrameworkBehavior));
    public double Width
    {
        get => (double)this.GetValue(WidthProperty);
        set => this.SetValue(WidthProperty, value);
    }

    public static readonly DependencyProperty IsOpenProperty
        = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(AnimationOpenCloseFrameworkBehavior), new FrameworkPropertyMetadata(false, OnOpenChanged));
    public bool IsOpen
    {
        get => (bool)this.GetValue(IsOpenProperty);
        set => this.SetValue(IsOpenProperty, value);
    }

    private static void OnOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        // An IsOpen value set before attaching is kept and applied later by OnInitialized.
        if (obj is not AnimationOpenCloseFrameworkBehavior ctrl || ctrl.AssociatedObject is null)
            return;

        ChangeOpenState(ctrl, (bool)e.NewValue, TimeSpan.FromSeconds(0.3));
    }

    private static void ChangeOpenState(AnimationOpenCloseFrameworkBehavior ctrl, bool isOpen, TimeSpan timeSpan)
    {
        // From is the current ActualWidth, so reversing mid-animation continues from the rendered
        // width instead of jumping.
        var smoothWidthAnimation = new DoubleAnimation
        {
            To = isOpen ? ctrl.Width : 0,
            From = ctrl.AssociatedObject.ActualWidth,
            Duration = timeSpan,
            EasingFunction = new QuinticEase() { EasingMode = EasingMode.EaseOut },
        };

        // The animation keeps its final value, which holds over any local Width on the element.
        ctrl.AssociatedObject.BeginAnimation(FrameworkElement.WidthProperty, smoothWidthAnimation);

        var fadeOpacityAnimation = new DoubleAnimation
        {
            To = isOpen ? 1 : 0,
            Duration = timeSpan,
            EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut },
        };

        ctrl.AssociatedObject.BeginAnimation(UIElement.OpacityProperty, fadeOpacityAnimation);

        // On close the Hidden key frame waits the full timeSpan (0.3 s) so the shrink and fade
        // finish first. On open, Visible is set at 0 so the growth is seen.
        var delayTimespanIfOpen = isOpen ? TimeSpan.FromSeconds(0) : timeSpan;
        ObjectAnimationUsingKeyFrames visibilityAnimation = new();
        visibilityAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame()
        {
            KeyTime = KeyTime.FromTimeSpan(delayTimespanIfOpen),
            Value = isOpen ? Visibility.Visible : Visibility.Hidden,
        });

        ctrl.AssociatedObject.BeginAnimation(UIElement.VisibilityProperty, visibilityAnimation);
    }
}
