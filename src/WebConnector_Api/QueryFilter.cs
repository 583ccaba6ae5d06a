/*
 * Time window for alarm and event queries, passed on as XML text.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Scada.WebEngine.Data.ScadaAPI;

public class QueryFilter
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }

    public string ToXml()
    {
        StringWriter writer = new StringWriter();
        // XmlSerializer writes a QueryFilter root element with From and To child elements.
        new XmlSerializer(typeof(QueryFilter)).Serialize(writer, this);
        return writer.ToString();
    }
}
