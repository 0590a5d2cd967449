/*
 * Maps a queue message for XmlSerializer: a root element carrying datetime, sqnum and type
 * attributes, one CommonInfo child and repeated InfoGroup children. InfoGroup elements nest
 * recursively, and each holds tag elements. A tag can contain itemlist elements that hold further
 * tags, so the tree has no fixed depth.
 */
using System.Xml.Serialization;

namespace Dradevio.Consoles.DataAccessors.MppsDataAccessor
{
	public class QueueRoot
	{
        [System.Xml.Serialization.XmlAttribute()]
        public string datetime;
        [System.Xml.Serialization.XmlAttribute()]
        public string sqnum;
        [System.Xml.Serialization.XmlAttribute()]
        public string type;
        [System.Xml.Serialization.XmlElement()]
        public CommonInfoClass CommonInfo;
        [System.Xml.Serialization.XmlElement()]
        public InfoGroupClass[] InfoGroup;
    }
    #region CommonInfo
    public class CommonInfoClass
    {
	    /// <summary>
	    /// With no serialization attributes, each public field here maps to a child element of the
	    /// same name.
	    /// </summary>
	    public string mpps_type;
	    public string host_ae;
	    public string err_code;
	    public string status;
	    public string err_message;
        public string target;
    }
    #endregion
    #region InfoGroup
    #region InfoGroup Class
    public class InfoGroupClass
    {
        [System.Xml.Serialization.XmlAttribute()]
        public string type;
        [System.Xml.Serialization.XmlElement("tag")]
        public tagClass[] tagArray;
        [System.Xml.Serialization.XmlElement()]
        public InfoGroupClass[] InfoGroup;
    }
    #region tag Class
    public class tagClass
    {
        [System.Xml.Serialization.XmlAttribute()]
        public string id;
        [System.Xml.Serialization.XmlAttribute()]
        public string type;
        /// <summary>
        /// Receives the tag's own text, while any itemlist children fill itemListArray.
        /// </summary>
        [System.Xml.Serialization.XmlText()]
        public string tag;

        [System.Xml.Serialization.XmlElement("itemlist")]
        public itemListClass[] itemListArray;
    }

    #region itemList Class
    public class itemListClass
    {
        [System.Xml.Serialization.XmlElement("tag")]
        public tagClass[] tagArray;
    }
    #endregion
    #endregion
    #endregion

    #endregion

}
