/*
 * Message object pairing an opened modal Stylet Screen with the Screen passed as its parent.
 */
using Stylet;

namespace NorroRa.Events
{
    public class ModalWindowOpenedEvent
    {
        public Screen modalWindow;
        public Screen parent;

        public ModalWindowOpenedEvent(Screen modalWindow, Screen parent)
        {
            this.modalWindow = modalWindow;
            this.parent = parent;
        }
    }
}
