/*
 * Adds a typed database and named PDP lists to a station. Derived classes supply the database
 * through GetDatabase. LoadData creates it on first use and loads it from the station's data
 * directory, and Close unloads it. Ordered value lists are kept under m_SynchObj and handed out by
 * name.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.CS.SBUtils;
using ZALRIVO.CS.Core.Interfaces.Logger;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public abstract class StationWithDatabase<T, V> : Station where T : PDP, new() where V : PDPValue<T>, new()
    {
        protected Database<T, V> m_Database = null;
        public abstract Database<T, V> GetDatabase ();
        public Database<T,V> Database
        {
            get { return m_Database; }
        }

        //---- lists for ordering database ----
        protected Dictionary<string, List<T>> m_OrderValueLists = new Dictionary<string,List<T>> ();
        protected Object m_SynchObj = new Object ();


        public StationWithDatabase (IStationContext iStationContext, string iStationName) :
            base (iStationContext, iStationName)
        {
        }

        public StationWithDatabase (IStationContext iStationContext, string iStationName, Boolean iActive) :
            base (iStationContext, iStationName, iActive)
        {
        }


        public StationWithDatabase (IStationContext iStationContext, string iStationName, string iDataDir) :
            base (iStationContext, iStationName, iDataDir)
        {
        }

        public StationWithDatabase (IStationContext iStationContext, string iStationName, string iDataDir, Boolean iActive) :
            base (iStationContext, iStationName, iDataDir, iActive)
        {
        }

        protected override void LoadData ()
        {
            // GetDatabase is called only while m_Database is null, so the instance outlives Close
            // and is loaded again on the next LoadData. If GetDatabase returns null, nothing is
            // loaded and Database stays null.
            if (m_Database == null) { m_Database = GetDatabase (); }
            if (m_Database != null) { m_Database.Load (m_DataDir); }
        }

        public virtual void CreateOrderValuesList (string iListName, List<T> iList)
        {
            try
            {
               lock (m_SynchObj)
               {
                  // Replaces any list of the same name. The list is stored by reference, so the
                  // caller's later changes show through GetOrderValueList. A null name makes the
                  // dictionary throw, which is logged rather than rethrown.
                  if (m_OrderValueLists.ContainsKey (iListName))
                  {
                     m_OrderValueLists.Remove(iListName);
                  }

                  m_OrderValueLists.Add (iListName, iList);
               }
            }
            catch (Exception)
            {
               Globals.Logger.Log (LogMessageType.ERROR, "Failed to created OrderValueList {0}", iListName);
            }
        }

        public virtual List<T> GetOrderValueList (string iListName)
        {
           lock (m_SynchObj)
           {
              List<T> lPDPs = null;
              // Yields null when no list has that name.
              m_OrderValueLists.TryGetValue (iListName, out lPDPs);
              return lPDPs;
           }
        }


        override public void Close()
        {
            if (m_Database != null)
            {
                // m_Database is kept after UnLoad, so Database still returns the unloaded
                // instance.
                m_Database.UnLoad();
            }
        }

    } // end of class

} // end of namespace
