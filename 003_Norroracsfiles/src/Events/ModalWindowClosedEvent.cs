/*
 * Message object pairing a closed modal Stylet Screen with the Screen passed as its parent.
 */
using Stylet;

namespace NorroRa.Events
{
    public class ModalWindowClosedEvent
    {
        public Screen modalWindow;
        public Screen parent;

        public ModalWindowClosedEvent(Screen modalWindow, Screen parent)
        {
            this.modalWindow = modalWindow;
            this.parent = parent;
        }
    }
}
