/*
 * Adds a debounced DelayedLengthChanged event to TimeLengthHolder. Each base LengthChanged
 * restarts a DispatcherTimer, and the event fires once the delay passes with no further change.
 * For example, with a 0.5 second delay and changes at 0.0 s and 0.3 s, it fires once at about 0.8
 * s. SetLength first cancels any pending delayed event.
 */
using System;
using System.Windows.Threading;

namespace NorroRa.Models {
    public class TimeLengthHolderDelayed : TimeLengthHolder {
        public event Action DelayedLengthChanged;
        private DispatcherTimer _delayedLengthChangedTimer;

        public TimeLengthHolderDelayed(int lengthInSeconds, float delayInSeconds) : base(lengthInSeconds) {
            _delayedLengthChangedTimer = new DispatcherTimer();
            _delayedLengthChangedTimer.Interval = TimeSpan.FromSeconds(delayInSeconds);
            _delayedLengthChangedTimer.Tick += (s, e) => { 
                // Stopping inside the tick makes the timer one-shot, so the event fires once per
                // burst of changes.
                _delayedLengthChangedTimer.Stop();
                DelayedLengthChanged?.Invoke();
            };
            LengthChanged += OnBaseLengthChanged;
        }

        public override void SetLength(int lengthInSeconds) {
            _delayedLengthChangedTimer.Stop();
            base.SetLength(lengthInSeconds);
        }

        private void OnBaseLengthChanged() {
            _delayedLengthChangedTimer.Stop();
            _delayedLengthChangedTimer.Start();
        }
    }
}
