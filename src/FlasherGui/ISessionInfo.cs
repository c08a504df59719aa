/*
 * Session data: an XML document with fiasco entries and a session key.
 */
using System.Xml;

namespace FlasherGui {
    public interface ISessionInfo {
        XmlDocument DataFile { get; }
        string Session { get; }
    }
}
