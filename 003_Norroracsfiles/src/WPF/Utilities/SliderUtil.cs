/*
 * Lets a Slider's thumb be grabbed by sliding onto it with the left button already held. When the
 * attached flag is true, a MouseEnter handler is attached to the Thumb inside the template's
 * PART_Track. On entry with the left button pressed, that handler raises a synthetic
 * MouseLeftButtonDown on the thumb and gives it keyboard focus. If the slider is not loaded yet,
 * wiring waits for Loaded, because the template part is only looked up then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace NorroRa.WPF.Utilities
{
    public static class SliderUtil
    {
        public static readonly DependencyProperty SelectThumbOnMouseOverWhilePressedProperty =
            DependencyProperty.RegisterAttached(
                "SelectThumbOnMouseOverWhilePressed",
                typeof(bool),
                typeof(SliderUtil),
                new UIPropertyMetadata(OnSelectThumbOnMouseOverWhilePressedChanged));

        public static bool GetSelectThumbOnMouseOverWhilePressed(Slider obj)
        { return (bool)obj.GetValue(SelectThumbOnMouseOverWhilePressedProperty); }
        public static void SetSelectThumbOnMouseOverWhilePressed(Slider obj, bool value)
        { obj.SetValue(SelectThumbOnMouseOverWhilePressedProperty, value); }

        private static void OnSelectThumbOnMouseOverWhilePressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var slider = sender as Slider;

            if (slider == null) return;

            if (!slider.IsLoaded)
            {
                // This lambda stays subscribed, so the wiring reruns with this change's value on
                // every later Loaded. The remove-then-add below keeps that from stacking handlers.
                slider.Loaded += (s, e2) => UpdateSliderEvents();
            }
            else
            {
                UpdateSliderEvents();
            }


            void UpdateSliderEvents()
            {
                // If the template has no Track named PART_Track, or the track has no thumb,
                // nothing is wired.
                var thumb = (slider.Template.FindName("PART_Track", slider) as Track)?.Thumb;

                if (thumb != null)
                {
                    if ((bool)e.NewValue == true)
                    {


                        // Removing first keeps one subscription when the flag is set to true
                        // again.
                        thumb.MouseEnter -= OnThumbMouseEnter;
                        thumb.MouseEnter += OnThumbMouseEnter;
                    }
                    else
                    {
                        thumb.MouseEnter -= OnThumbMouseEnter;
                    }
                }
            }
        }

        private static void OnThumbMouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // synthesize the event
                var e2 = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                // The thumb then handles a left button press as if it had been clicked directly,
                // which starts its drag.
                e2.RoutedEvent = UIElement.MouseLeftButtonDownEvent;

                if (!(sender is Thumb thumb))
                    return;

                thumb.RaiseEvent(e2);

                // Focusable is set first because an element that is not focusable cannot take
                // keyboard focus.
                thumb.Focusable = true;

                Keyboard.Focus(thumb);
            }
        }
    }
}
