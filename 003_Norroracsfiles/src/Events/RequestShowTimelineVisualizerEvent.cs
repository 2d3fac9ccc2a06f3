/*
 * Signal-only message with no fields; its type alone carries the request.
 */
namespace NorroRa.Events
{
    public class RequestShowTimelineVisualizerEvent
    {
        public RequestShowTimelineVisualizerEvent()
        {
        }
    }
}
