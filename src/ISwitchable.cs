/*
 * Contract through which a page can be handed an arbitrary state object.
 */
namespace ValvaTec
{
    public interface ISwitchable
    {
        void UtilizeState(object state);
    }
}
