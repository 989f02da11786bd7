using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DRAVEVIO.MainApp.View
{
    /// <summary>
    ///   Attached behavior that will show a drop down button's context menu on left mouse click
    /// </summary>
    public static class DropDownButtonBehavior
    {
        /// <summary>
        ///   Attached dependency property that enables or disables the left click behavior
        /// </summary>
        public static readonly DependencyProperty IsLeftClickEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsLeftClickEnabled",
                typeof(bool),
                typeof(DropDownButtonBehavior),
                new UIPropertyMetadata(false, OnIsLeftClickEnabled));

        public static bool GetIsLeftClickEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLeftClickEnabledProperty);
        }

        public static void SetIsLeftClickEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLeftClickEnabledProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value actually changes. Setting true twice therefore never
        /// adds the handler twice. Targets that are not a Button are ignored.
        /// </summary>
        private static void OnIsLeftClickEnabled(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If it's not a Button, don't care
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            // Ignore invalid attribute usage
            if (!(e.NewValue is bool))
            {
                return;
            }

            // The tunnelling preview event runs before the button's own handling of the
            // left-button release.
            if ((bool)e.NewValue) // Add the handler
            {
                button.PreviewMouseLeftButtonUp += ShowContextMenu;
            }
            else
            {
                button.PreviewMouseLeftButtonUp -= ShowContextMenu;
            }
        }

        private static void ShowContextMenu(object sender, RoutedEventArgs e)
        {
            // The menu opens only when the event's OriginalSource is itself a Button.
            var button = e.OriginalSource as Button;
            if (button != null)
            {
                // Bottom placement is measured against PlacementTarget, so the target is set to
                // the button to show the menu directly below it.
                button.ContextMenu.Placement = PlacementMode.Bottom;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
                // Marking the event handled stops the bubbling MouseLeftButtonUp from reaching
                // handlers that skip handled events.
                e.Handled = true;
            }
        }
    }
}
