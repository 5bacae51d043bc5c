/*
 * Attached IsFocused property that moves logical and keyboard focus to a UIElement when its bound
 * value turns true, so a view model can drive focus.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Helpers.Classes
{
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool),
            typeof(FocusExtension), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws for any target that is not a UIElement.
            var uie = (UIElement)d;
            if ((bool)e.NewValue)
            {
                // Focus is queued on the current thread's dispatcher rather than set inline, so it
                // runs after this change handler returns; a change to false does nothing.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { uie.Focus(); Keyboard.Focus(uie); }));
            }
        }
    }
}
