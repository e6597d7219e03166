/*
 * Contract for objects that persist themselves through one parameterless Save call.
 */
namespace ZALRIVO.CS.PcdWebServerSim
{
    public interface ISaveAble
    {
        void Save();
    }
}
