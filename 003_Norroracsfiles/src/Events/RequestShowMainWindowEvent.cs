namespace NorroRa.Events
{
    /// <summary>
    /// The parameterless constructor leaves forceOpen false, so the render check still applies.
    /// </summary>
    public class RequestShowMainWindowEvent
    {
        // will skip any render check
        public bool forceOpen;

        // blank constructor
        public RequestShowMainWindowEvent()
        {

        }

        // constructor with params
        public RequestShowMainWindowEvent(bool forceOpen)
        {
            this.forceOpen = forceOpen;
        }
    }
}
