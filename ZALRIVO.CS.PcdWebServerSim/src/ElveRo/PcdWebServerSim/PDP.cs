/*
 * Base for a variable address that Create fills in from its text.
 */
namespace ElveRo.PcdWebServerSim
{
    public abstract class PDP
    {
        public abstract void
        Create(string iPDP);
    }
}
