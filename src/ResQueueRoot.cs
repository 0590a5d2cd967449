/*
 * Maps the response message: datetime, refnum and type attributes plus a CommonInfo holding only
 * err_code.
 */
using System;
using System.Xml.Serialization;

namespace Dradevio.Consoles.DataAccessors.MppsDataAccessor
{
    public class ResQueueRoot
    {
        [System.Xml.Serialization.XmlAttribute()]
        public System.DateTime datetime;
        [System.Xml.Serialization.XmlAttribute()]
        public string refnum;
        [System.Xml.Serialization.XmlAttribute()]
        public string type;
        [System.Xml.Serialization.XmlElement()]
        public ResCommonInfoClass CommonInfo;
    }

    public class ResCommonInfoClass
    {
        public string err_code;
    }
}
