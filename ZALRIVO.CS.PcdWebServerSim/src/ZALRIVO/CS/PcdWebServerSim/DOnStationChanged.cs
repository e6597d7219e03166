/*
 * Delegate type for callbacks that take one Station and return nothing.
 */
namespace ZALRIVO.CS.PcdWebServerSim
{
  public delegate void DOnStationChanged(Station iStation);
}
