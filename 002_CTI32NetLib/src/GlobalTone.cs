/*
 * Holds one tone definition for XML serialization: two frequencies and the on and off times, each
 * with an allowed deviation, plus Repeating, TrailingEdge and ToneId. Each field maps to a child
 * element of the same name under a GlobalTone root.
 */
using System;
using System.Xml.Serialization;

namespace CTI32NetLib
{
    [Serializable]
    [XmlRoot(ElementName = "GlobalTone")]
    public class GlobalTone
    {
        [XmlElement("Frequency1")]
        public int Frequency1;
        [XmlElement("Frequency1Deviation")]
        public int Frequency1Deviation;
        [XmlElement("Frequency2")]
        public int Frequency2;
        [XmlElement("Frequency2Deviation")]
        public int Frequency2Deviation;
        [XmlElement(ElementName = "OnTime")]
        public int OnTime;
        [XmlElement("OnTimeDeviation")]
        public int OnTimeDeviation;
        [XmlElement("OffTime")]
        public int OffTime;
        [XmlElement("OffTimeDeviation")]
        public int OffTimeDeviation;
        [XmlElement("Repeating")]
        public int Repeating;
        [XmlElement("TrailingEdge")]
        public int TrailingEdge;
        [XmlElement("ToneId")]
        public string ToneId = "";
    }
}
