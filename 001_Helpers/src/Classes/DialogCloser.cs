/*
 * Lets a view model close a WPF window by binding an attached bool? property: each change of the
 * value is pushed into the window's DialogResult, and a window that was not opened as a dialog is
 * closed instead when the new value is not null.
 */
using System.Windows;

namespace Helpers.Classes
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window)
            {
                try
                {
                    // WPF throws here unless the window was shown with ShowDialog, which is why
                    // the catch below falls back to Close.
                    window.DialogResult = e.NewValue as bool?;
                }
                catch (System.InvalidOperationException)
                {
                    // Window is not shown as a dialog: close it instead.
                    if (e.NewValue != null)
                    {
                        window.Close();
                    }
                }
            }
        }
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
