namespace ZALRIVO.CS.PcdWebServerSim
{
  /// <summary>
  /// Abstract base: every concrete subclass must implement Create to parse a PDP definition string.
  /// </summary>
  public abstract class PDP
  {
    /// <summary>
    /// Construct PDP based on string in format:
    /// 
    /// PDP,,Address[/Nr][,Format]
    /// 
    /// PDP,,IMB 
    /// PDP,,I0/10,D
    /// PDP,,I2/10
    /// PDP,,DB0.0/64,C
    /// PDP,,R5/10,K
    /// PDP,,TEXTDB0 
    /// PDP,,TEXT0002/10,H
    /// PDP,,XD0020,I
    /// 
    /// </summary>
    abstract public void Create(string iPDP);

  }
}
