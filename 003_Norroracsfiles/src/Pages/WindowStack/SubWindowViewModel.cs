/*
 * Holds the position, size, content and topmost state of one window in a WindowStackViewModel
 * stack, as change-notifying properties for a view to bind to. The owner learns of changes through
 * two callbacks. ContentChanged fires when Content actually changes. SizeChangedManually fires on
 * size or position changes made while a manual resize is in progress, and once more when that
 * resize ends. OnResizeStarted and OnResizeFinished must bracket a user resize for the
 * intermediate notifications to fire.
 */
using GongSolutions.Wpf.DragDrop;
using SELDAZO.Validation;
using Stylet;
using System;
using static NorroRa.Pages.WindowStackViewModel;



namespace NorroRa.Pages {

    public class SubWindowViewModel : Screen
    {
        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Set by the owner. Sizes and positions assigned in code outside a resize never raise it.
        /// </summary>
        public Action<SubWindowViewModel> SizeChangedManually;
        public Action<SubWindowViewModel> ContentChanged;
        private TimelineMainTimelineVisualizerViewModel _mainVisualizerViewModel;
        public TimelineMainTimelineVisualizerViewModel MainVisualizerViewModel
        {
            get => _mainVisualizerViewModel;
            set => SetAndNotify(ref _mainVisualizerViewModel, value);
        }
        private Screen _content;
        public Screen Content
        {
            get => _content;
            set
            {
                // SetAndNotify reports true only when the value differs, so assigning the same
                // content again does not raise ContentChanged.
                if(SetAndNotify(ref _content, value))
                {
                    ContentChanged?.Invoke(this);
                }
            }
        }

        private WindowStackViewModel _owner;
        public WindowStackViewModel Owner
        {
            get { return _owner; }
            set { SetAndNotify(ref _owner, value); }
        }

        

        private bool _isTopmost;
        public bool IsTopmost
        {
            get => _isTopmost;
            set => SetAndNotify(ref _isTopmost, value);
        }

        /// <summary>
        /// New windows start at 100 on both Top and Left until the owner places them.
        /// </summary>
        private int _top = 100;
        public int Top
        {
            get { return _top; }
            set {
                SetAndNotify(ref _top, value);
                // OnPositionChanged runs even when the value is unchanged, and it is gated on
                // IsChangingSizeManually, not on IsMovingManually.
                OnPositionChanged();
            }
        }


        private int _left = 100;
        public int Left
        {
            get { return _left; }
            set {
                SetAndNotify(ref _left, value);
                OnPositionChanged();
            }
        }

        private int _minWidth;
        public int MinWidth
        {
            get { return _minWidth; }
            set
            {
                SetAndNotify(ref _minWidth, value);
                OnSizeChanged();
            }
        }


        private int _minHeight;
        public int MinHeight
        {
            get { return _minHeight; }
            set {
                SetAndNotify(ref _minHeight, value);
                OnSizeChanged();
            }
        }



        
        private int _height;
        public int Height
        {
            get { return _height; }
            set {
                SetAndNotify(ref _height, value);
                OnSizeChanged();
            }
        }


        private int _width;
        public int Width
        {
            get { return _width; }
            set {
                SetAndNotify(ref _width, value);
                OnSizeChanged();
            }
        }


        private bool _isChangingSizeManually;
        public bool IsChangingSizeManually
        {
            get => _isChangingSizeManually;
            set => SetAndNotify(ref _isChangingSizeManually, value);
        }


        private bool _isMovingManually;
        public bool IsMovingManually
        {
            get => _isMovingManually;
            set => SetAndNotify(ref _isMovingManually, value);
        }

        /// <summary>
        /// In this constructor windowManager and eventAggregator stay null; only the sample size is
        /// set.
        /// </summary>
        public SubWindowViewModel()
        {
            // Sample data constructor
            Height = 100;
            Width = 200;
        }

        public SubWindowViewModel(IWindowManager windowManager, IEventAggregator eventAggregator)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
        }

        public void SetOwner(WindowStackViewModel owner)
        {
            Owner = owner;
        }

        
        public void OnSizeChanged()
        {
            if(IsChangingSizeManually) { SizeChangedManually?.Invoke(this); }
        }

        private void OnPositionChanged()
        {
            if (IsChangingSizeManually) { SizeChangedManually?.Invoke(this); }
        }



        public void OnResizeStarted()
        {
            IsChangingSizeManually = true;
        }

        /// <summary>
        /// The flag is cleared before the callback, so the handler sees the resize as finished. The
        /// callback fires even if no size changed during the resize.
        /// </summary>
        public void OnResizeFinished()
        {
            IsChangingSizeManually = false;
            SizeChangedManually?.Invoke(this);
        }


        public void Close()
        {
            this.RequestClose();
        }
    }
}
