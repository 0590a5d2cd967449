// Stand-in for the host platform: the data source through which the host hands data to plug-ins.
// It serializes with XmlSerializer, so a host can read one from a file.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Dradevio.Consoles.DataAccessors.Datas.Orders;

namespace Dradevio.Platform.Frameworks.Datas
{
    public class DataSource
    {
        [XmlElement("Value")]
        public List<DataValue> Values = new List<DataValue>();

        [XmlElement("List")]
        public List<DataSourceList> Lists = new List<DataSourceList>();

        /// <summary>
        /// Raised by NotifyValueChanged, for the host to listen to.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// The value under that key, or null when it is absent.
        /// </summary>
        public object GetValue(string key)
        {
            return Values.Find(v => v.Key == key)?.Text;
        }

        public void SetValue(string key, string text)
        {
            Values.RemoveAll(v => v.Key == key);
            Values.Add(new DataValue { Key = key, Text = text });
        }

        /// <summary>
        /// The list under that name, or null when it is absent.
        /// </summary>
        public List<DataSource> GetDataSourceList(string name)
        {
            return Lists.Find(l => l.Name == name)?.Items;
        }

        public void NotifyValueChanged(object sender, EventArgs e)
        {
            ValueChanged?.Invoke(sender, e);
        }
    }

    public class DataValue
    {
        [XmlAttribute]
        public string Key;

        [XmlText]
        public string Text;
    }

    public class DataSourceList
    {
        [XmlAttribute]
        public string Name;

        [XmlElement("Series", typeof(Series))]
        [XmlElement("Exposure", typeof(ExposureConditionIndex))]
        [XmlElement("Detail", typeof(ExposureConditionDetail))]
        [XmlElement("Item", typeof(DataSource))]
        public List<DataSource> Items = new List<DataSource>();
    }
}
