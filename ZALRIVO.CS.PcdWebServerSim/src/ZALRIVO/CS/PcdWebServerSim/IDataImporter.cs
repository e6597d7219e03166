/*
 * Contract for importers started for an IStation with string parameters, stopped on request, and
 * reporting a text state and a finished flag.
 */
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public interface IDataImporter
    {
        void StartImportData( IStation iStation, Dictionary<string, string> iParameters );
        void StopImportData();
        string State
        {
            get;
        }
        bool Finished
        {
            get;
        }
    }
}
