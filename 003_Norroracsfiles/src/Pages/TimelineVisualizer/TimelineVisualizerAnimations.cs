using Stylet;

namespace NorroRa.Pages.TimelineVisualizer
{
    public class TimelineVisualizerAnimations
    {
        //Pause/Play, Duplicate, Delete, Etc Buttonsk
        public TimelineVisualizerAnimationState TaskControls { get; } = new TimelineVisualizerAnimationState();

        //The options button, positioned at the left - second window that appears in bottom stack
        public TimelineVisualizerAnimationState Options { get; } = new TimelineVisualizerAnimationState();

        //The timeline dropdown + visualizer name, located in mid portion for new bottom stack layout
        public TimelineVisualizerAnimationState TimelineName { get; } = new TimelineVisualizerAnimationState();
    }

    /// <summary>
    /// Hidden is both flags false, revealed is IsRevealed only, hiding is both true.
    /// </summary>
    public class TimelineVisualizerAnimationState : PropertyChangedBase
    {
        private bool _isRevealed;
        public bool IsRevealed
        {
            get { return _isRevealed; }
            set { SetAndNotify(ref _isRevealed, value); }
        }

        private bool _isHiding;
        public bool IsHiding
        {
            get { return _isHiding; }
            set { SetAndNotify(ref _isHiding, value); }
        }

        public void OnRevealed()
        {
            IsRevealed = true;
        }

        /// <summary>
        /// IsRevealed stays true while hiding, until OnHidden runs.
        /// </summary>
        public void OnBeginHiding()
        {
            IsHiding = true;
        }

        /// <summary>
        /// Clears both flags together, back to the hidden state.
        /// </summary>
        public void OnHidden()
        {
            IsRevealed = false;
            IsHiding = false;
        }
    }
}
