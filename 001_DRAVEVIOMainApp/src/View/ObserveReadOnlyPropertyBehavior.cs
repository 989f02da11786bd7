/*
 * Mirrors an element's read-only IsVisible into the settable attached property ObservedIsVisible,
 * so XAML can bind to it. Setting Observe to true subscribes the element to IsVisibleChanged and
 * copies the current visibility at once. Each later change recopies it through the same update
 * method. Setting Observe to false unsubscribes and leaves the last copied value in place.
 */
using System.Windows;

namespace DRAVEVIO.MainApp.View
{
    /// <summary>
    ///   Attached behavior that only observes read-only properties via Data binding;
    /// </summary>
    public static class ObserveReadOnlyPropertyBehavior
    {
        /// <summary>
        ///   A dependency property that controls whether its target should be tracked by this behavior or not.
        /// </summary>
        public static readonly DependencyProperty ObserveProperty =
            DependencyProperty.RegisterAttached(
                "Observe",
                typeof(bool),
                typeof(ObserveReadOnlyPropertyBehavior),
                new UIPropertyMetadata(false, OnObserveChanged));

        /// <summary>
        ///   Readonly-property that is true if the target element is visible.
        /// </summary>
        public static readonly DependencyProperty ObservedIsVisibleProperty =
            DependencyProperty.RegisterAttached(
                "ObservedIsVisible",
                typeof(bool),
                typeof(ObserveReadOnlyPropertyBehavior));

        public static bool GetObserve(UIElement target)
        {
            return (bool)target.GetValue(ObserveProperty);
        }

        public static void SetObserve(UIElement target, bool value)
        {
            target.SetValue(ObserveProperty, value);
        }

        public static bool GetObservedIsVisible(UIElement target)
        {
            return (bool)target.GetValue(ObservedIsVisibleProperty);
        }

        public static void SetObservedIsVisible(UIElement target, bool value)
        {
            target.SetValue(ObservedIsVisibleProperty, value);
        }

        private static void OnObserveChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = sender as UIElement;
            if (uiElement == null)
            {
                return;
            }

            // Ignore invalid attribute usage
            if (!(e.NewValue is bool))
            {
                return;
            }

            // WPF runs this callback only when the value really changes, so setting true twice
            // does not add a second handler.
            if ((bool)e.NewValue) // Add the handler
            {
                uiElement.IsVisibleChanged += OnIsVisibleChanged;

                // IsVisibleChanged fires only on later changes, so without this initial copy the
                // mirror would stay at its default false until visibility first flips.
                UpdateObservedIsVisible(uiElement);
            }
            else
            {
                uiElement.IsVisibleChanged -= OnIsVisibleChanged;
            }
        }

        /// <summary>
        /// sender is the element subscribed in OnObserveChanged, so the cast holds.
        /// </summary>
        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateObservedIsVisible((UIElement)sender);
        }

        private static void UpdateObservedIsVisible(UIElement uiElement)
        {
            // SetCurrentValue keeps any binding on ObservedIsVisible in place, where SetValue
            // would replace it with a local value.
            uiElement.SetCurrentValue(ObservedIsVisibleProperty, uiElement.IsVisible);
        }
    }
}
