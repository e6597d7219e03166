/*
 * Lists the stages of a data import, from connecting through the area reads to closing, then
 * Finished, Aborted and Failed.
 */
namespace ZALRIVO.CS.PcdWebServerSim
{
  public enum EDataImportState
  {
    EstablishingConnection,
    ReadRegisters,
    ReadTCs,
    ReadFlags,
    ReadIOs,
    ReadDBsTexts,
    ClosingConnection,
    Finished,
    Aborted,
    Failed
  }
}
