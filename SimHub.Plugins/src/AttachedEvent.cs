/*
 * Raises a parameterless event on demand, and does nothing when no handler is subscribed.
 */
namespace SimHub.Plugins
{
    public class AttachedEvent
    {
        public event AttachedEventDelegate Trigerred;

        public void Trigger()
        {
            if (Trigerred != null)
            {
                Trigerred();
            }
        }
    }
}
