/*
 * Holds the installed revision and the time of the last server check, the record kept as XML in
 * version.xml.
 */
using System;

namespace HeadLine.Updater
{
    public class UpdateInfo
    {
        private Int32 currentRevision;
        public Int32 CurrentRevision
        {
            get { return currentRevision; }
            set { currentRevision = value; }
        }

        private DateTime lastUpdate;
        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; }
        }
    }
}
