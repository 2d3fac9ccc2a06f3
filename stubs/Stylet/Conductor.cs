// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
namespace Stylet
{
    /// <summary>A screen that owns one active item at a time; closing it closes that item.</summary>
    public class Conductor<T> : Screen where T : class
    {
        private T activeItem;

        /// <summary>Setting it is ChangeActiveItem(value, true): the previous item is closed.</summary>
        public T ActiveItem
        {
            get { return activeItem; }
            set { ChangeActiveItem(value, true); }
        }

        /// <summary>
        /// Makes newItem the active item and closes the previous one. This stand-in has no
        /// activate/deactivate life cycle, so autoActivate has nothing more to do.
        /// </summary>
        public void ChangeActiveItem(T newItem, bool autoActivate)
        {
            T previous = activeItem;
            if (ReferenceEquals(previous, newItem))
            {
                return;
            }
            activeItem = newItem;
            NotifyOfPropertyChange(nameof(ActiveItem));
            (previous as IScreen)?.RequestClose();
        }

        protected override void OnClose()
        {
            (activeItem as IScreen)?.RequestClose();
            base.OnClose();
        }
    }
}
