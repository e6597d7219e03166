/*
 * Base for a PDP's value, which Create fills from a PDP and text.
 */
namespace ZALRIVO.CS.PcdWebServerSim
{
  public abstract class PDPValue<T> where T : PDP
  {
      public abstract void Create(T iPDP, string iPDPValue);
  }
}
