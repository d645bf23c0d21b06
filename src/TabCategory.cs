using System.Collections.Generic;
using System.Xml.Serialization;

namespace HelloDoor.Tab
{
    /// <summary>
    /// One tab of the tab layout: its name and its contact buttons.
    /// </summary>
    public class TabCategory
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlElement("buttonContact")]
        public List<buttonContact> buttonContacts { get; set; }
    }
}
