/*
 * Adds the XML data file that comes with a session to ServerResponse. An instance built from an
 * error has a null DataFile.
 */
using System.Xml;
using FlasherGui.ServerLibrary;

namespace FlasherGui
{
    public class SessionInfo : ServerResponse, ISessionInfo
    {
        private XmlDocument dataFile;

        public SessionInfo(ServerError errors)
            : base(errors)
        {
            this.dataFile = null;
        }

        public SessionInfo(string session, XmlDocument dataFile)
            : base(session)
        {
            this.dataFile = dataFile;
        }

        public XmlDocument DataFile
        {
            get
            {
                return dataFile;
            }
        }
    }
}
