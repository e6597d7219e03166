using System;
using System.Collections.Generic; // Dictionary
using System.Globalization; // CultureInfo

namespace ZALRIVO.CS.PcdWebServerSim
{

   /// <summary>
   /// abstract base class for setup query strings
   /// </summary>
   public abstract class SetupCommand
   {
      /// <summary>
      /// creates a SetupCommand from a query parameter string.
      /// Note: the general command token is deleted from the query string
      /// </summary>
      /// <param name="iQuery">the query string</param>
      public abstract void Create (string iQuery);


      /// <summary>
      /// returns the name of the Command
      /// </summary>
      /// <returns>the command name</returns>
      protected abstract string GetName ();


      /// <summary>
      /// handles a parameter defined by a name ir value pair
      /// </summary>
      /// <param name="iName">the name of the parameter</param>
      /// <param name="iValue">the value of the parameter</param>
      public abstract void HandleParameter (string iName, string iValue);


      // executes and returns a result string
      public abstract string Execute (IStationContext iStationContext);

      protected void ThrowResponseException (string iMessage, params object[] iArgs)
      {
         string lError = "Command " + GetName () + ":" + String.Format (iMessage, iArgs);
         throw new EResponseException (lError);
      }

      protected void ThrowResponseException (Exception iException)
      {
         string lError = "Command " + GetName () + ":" + iException.Message;
         throw new EResponseException (lError);
      }
      /// <summary>
      /// Format is name=value pairs joined by '&amp;'; an empty query sets no parameters, and a
      /// repeated name is handled again, so the last value wins.
      /// </summary>
      public virtual void ParseParameter (string iQuery)
      {
         //format: <name1>=<value1>&<name2>=<value2>...
         if (String.Empty == iQuery)
         {
            return;
         }

         // split the query into single parameters
         string[] parameters = iQuery.Split('&');
         foreach (string item in parameters)
         {
            // Empty items from "a=1&&b=2" or a trailing '&' are skipped.
            if (String.Empty == item)
            {
               continue;
            }
            // now we have a single parameter
            string[] pair = item.Split('=');

            // "a" and "a=b=c" are both rejected, so a value can never contain '='.
            if (2 != pair.Length)
            {
               // invalid parameter format found
               ThrowResponseException ("invalid setup parameters: {0}", iQuery);
            }

            // Name and value are passed on exactly as split, with no trimming or decoding.
            HandleParameter (pair[0], pair[1]);
         } // end of foreach
      }

   } // end of class


   /// <summary>
   /// SetupCommand to remove all PCDs. Parameters:
   /// </summary>
   class SetupCmdRemoveAllStations : SetupCommand
   {

      public const string Name = "RemoveAllStations";

      private bool m_RemoveDataDirs;

      protected override string GetName ()
      {
         return Name;
      }

      /// <summary>
      /// Every outcome is returned as "code|text" and exceptions never leave this method; 0 is
      /// success and 3 any failure.
      /// </summary>
      public override string Execute (IStationContext iStationContext)
      {
         string lResult = "";

         try
         {
             iStationContext.StationList.RemoveAllStations(m_RemoveDataDirs);

             lResult = "0|All stations successful removed";
         }
         catch (Exception e)
         {
            lResult = String.Format ("3|Unknown error: {0}", e.Message);
         }

         return lResult;
      }


      public override void HandleParameter (string iName, string iValue)
      {
          // since we are currently not planning to add 
          // further parameters we can just handle REMOVEDATADIRS here
          string upname = iName.ToUpper();
          switch (upname)
          {
              case "REMOVEDATADIRS":
                  {
                      // Only "1" or "0" is accepted; without the parameter the data directories
                      // are kept.
                      if (iValue == "1")
                      {
                          m_RemoveDataDirs = true;
                      }
                      else if (iValue == "0")
                      {
                          m_RemoveDataDirs = false;
                      }
                      else
                        // invalid parameter value found
                        ThrowResponseException("invalid setup parameter: {0}={1}", iName, iValue);
                     break;
                  }
              default:
                ThrowResponseException ("unknown setup parameter: {0}", iName);
                    break;
          }
      }

      public override void Create (string iQuery)
      {
         try
         {
            ParseParameter (iQuery);
         }
         catch (Exception e)
         {
            // The inner message already carries the command prefix, e.g. "Command
            // RemoveAllStations:1|Command RemoveAllStations:unknown setup parameter: FOO".
            ThrowResponseException ("1|{0}", e.Message);
         }
      }

  
   }


   /// <summary>
   /// SetupCommand for import data. Parameters:
   /// </summary>
   class SetupCmdImportData : SetupCommand
   {

      public const string Name = "ImportData";

      protected override string GetName ()
      {
         return Name;
      }


      public override string Execute (IStationContext iStationContext)
      {
         string lResult = "";

         try
         {
            IStation lStation = iStationContext.StationList.GetStation (m_StationName, "");

            if (lStation != null)
            {
               switch (m_Command)
               {
                  case "START":
                     {
                         // This state change happens before the start and is not reverted if the
                         // start fails.
                         lStation.SetStationState(false, string.Empty);
                        // start import
                        Boolean lRes = lStation.StartImportData (m_AdditionalParameters);
                        if (lRes == false)
                        {
                           lResult = "5|Failed to start data import";
                        }
                        else
                        {
                           lResult = "0|Data import started";
                        }
                        break;
                     }
                  case "STOP":
                     {
                        // stop import
                        Boolean lRes = lStation.StopImportData ();
                        if (lRes == false)
                        {
                           lResult = "6|Failed to stop data import";
                        }
                        else
                        {
                           lResult = "0|Data import stopped";
                        }
                        break;
                     }
                  case "GETSTATE":
                     {
                        // get import state
                        lResult = String.Format ("State={0}", lStation.ImportDataState);
                        break;
                     }
                  default:
                     // A query without COMMAND leaves it empty and ends here with code 4.
                     lResult = String.Format ("4|Unknown command: {0}", m_Command);
                     break;
               } // end of switch
            }
            else
            {
               lResult = String.Format ("1|Unknown station: {0},{1}", m_StationName, m_Group);
            }
         }
         catch (Exception e)
         {
            lResult = String.Format ("3|Unknown error: {0}", e.Message);
         }

         return lResult;
      }


      public override void HandleParameter (string iName, string iValue)
      {
         string upname = iName.ToUpper ();

         switch (upname)
         {
            case "STATION":
               // Station and group are compared in lower case with the invariant culture, while
               // the command is upper-cased with the current culture.
               m_StationName = iValue.ToLower (CultureInfo.InvariantCulture);
               break;
            case "GROUP":
               m_Group = iValue.ToLower (CultureInfo.InvariantCulture);
               break;
            case "COMMAND":
               m_Command = iValue.ToUpper ();
               break;
            default: // all others are additional optional parameter
               // Keys are upper-cased, so "foo" and "FOO" share one entry and the last value wins.
               m_AdditionalParameters[upname] = iValue;
               break;
         }
      }

      public override void Create (string iQuery)
      {
         try
         {
            ParseParameter (iQuery);
         }
         catch (Exception e)
         {
            ThrowResponseException ("1|{0}", e.Message);
         }
      }



      /// <summary>
      /// Never cleared, so a second Create on the same instance adds to the earlier parameters.
      /// </summary>
      private Dictionary<string, string> m_AdditionalParameters = new Dictionary<string, string> ();
      private string m_Command = "";
      private string m_StationName = "";
      private string m_Group = "";
   }


} // end of namespace
