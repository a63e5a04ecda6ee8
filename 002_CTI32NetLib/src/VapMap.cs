/*
 * Loads an XML table that maps keys such as digits, numbers and words like "point", "hundred" and
 * "thousand" to values. MapNumber turns a number string into comma-separated values in one of
 * three ways: digit by digit, as dollars and cents, or as a spoken quantity. The last two split
 * the whole part into millions, thousands and a remainder, and speak each group through
 * MagnitudeHelper, which emits keys through MapHelper. Keys missing from the table are left out
 * silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/***
<?xml version="1.0" encoding="utf-8"?>
<VapMap xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
  <SortedDictionary>
    <Item>
      <Key>default</Key>
      <Value>default</Value>
    </Item>
    <Item>
      <Key>0</Key>
      <Value>01.WAV</Value>
    </Item>
    <Item>
      <Key>1</Key>
      <Value>02.WAV</Value>
    </Item>
    <Item>
      <Key>10000</Key>
      <Value>50.WAV</Value>
    </Item>
    ...
  </SortedDictionary>
</VapMap>
***/

namespace CTI32NetLib
{
    class VapMap
    {
        static public void Log(string s, params object[] args)
        {
            cti.LogMessage(s, args);
        }

        /// <summary>
        /// CurrentCultureIgnoreCase makes "Point" and "point" the same key, so a file that holds
        /// both fails to load on the duplicate.
        /// </summary>
        private SerializableSortedDictionary<string, string> m_Map
            = new SerializableSortedDictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        public VapMap(string filename)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            // The file must start with a VapMap element whose first child is the dictionary
            // element, which ReadXml consumes. The reader is closed in finally, so the file is
            // released even when parsing throws.
            XmlReader r = XmlReader.Create(filename);
            try
            {
                r.ReadStartElement("VapMap");
                m_Map.ReadXml(r);
            }
            finally
            {
                r.Close();
            }
        }
        public void Save(string filename)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            // Writes a VapMap element holding the Item elements from WriteXml, with line breaks
            // around them. The writer is closed even when writing throws.
            XmlWriter w = XmlWriter.Create(filename);
            try
            {
                w.WriteWhitespace("\r\n");
                w.WriteStartElement("VapMap");
                w.WriteWhitespace("\r\n");
                m_Map.WriteXml(w);
                w.WriteEndElement();
                w.WriteWhitespace("\r\n");
            }
            finally
            {
                w.Close();
            }
        }
         public string MapIt(string stringToMap)
        {
            StringBuilder sb = new StringBuilder();
            return sb.ToString();
        }
        /// <summary>
        /// Looks up each entry in order and joins the values found with commas, skipping unknown
        /// entries. Example: ["1","x","2"] with 1 and 2 mapped gives two values joined by one
        /// comma.
        /// </summary>
        public string MapEntries(string[] vapMapEntries)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (string s in vapMapEntries)
            {
                string mapBuffer = null;
                try
                {
                    mapBuffer = m_Map[s];
                }
                catch (KeyNotFoundException)
                {
                }
                if (mapBuffer != null)
                {
                    if (first)
                    {
                        sb.Append(mapBuffer);
                        first = false;
                    }
                    else
                    {
                        sb.Append("," + mapBuffer);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Appends the value for item, preceded by a comma unless sb is still empty. An empty, null
        /// or unmapped item adds nothing.
        /// </summary>
        private void MapHelper(StringBuilder sb, string item)
        {
            if (item == "") return;
            if (item == null) return;
            string mapBuffer = null;
            try
            {
                mapBuffer = m_Map[item];
            }
            catch (KeyNotFoundException)
            {
            }
            if (mapBuffer == null) return;
            if (sb.Length > 0)
            {
                sb.Append("," + mapBuffer);
            }
            else
            {
                sb.Append(mapBuffer);
            }
        }
        /// <summary>
        /// Speaks one group of up to three digits followed by a magnitude word. A group of 1 says
        /// "1" and the singular word unless alwaysPlural is set. Otherwise the hundreds digit and
        /// "hundred" are said, then the remainder 1–99 as a single key. Example: 245 with
        /// "thousand" gives "2","hundred","45","thousand".
        /// </summary>
        private void MagnitudeHelper(StringBuilder sb, int iValue, string magnitudePlural, string MagnitudeSingular, bool sayZero, bool alwaysPlural)
        {
            if (iValue > 1000)
            {
                iValue = iValue % 1000;
            }

            // With sayZero false a zero group produces nothing, so zero millions or thousands are
            // not spoken. After a spoken higher group (alwaysPlural) a zero says only the
            // magnitude, so 1000 dollars is "1","thousand","dollars".
            if (iValue == 0)
            {
                if (sayZero)
                {
                    if (!alwaysPlural)
                        MapHelper(sb, "0");

                    MapHelper(sb, magnitudePlural);
                }
            }
            else if (iValue == 1)
            {
                MapHelper(sb, "1");
                if (alwaysPlural)
                    MapHelper(sb, magnitudePlural);
                else
                    MapHelper(sb, MagnitudeSingular);
            }
            else
            {

                int iValue2 = iValue / 100;
                int iRemainder = iValue % 100;
                if (iValue2 > 0)
                {
                    MapHelper(sb, iValue2.ToString());
                    MapHelper(sb, "hundred");
                }

                if (iRemainder > 0)
                {
                    MapHelper(sb, iRemainder.ToString());
                }

                MapHelper(sb, magnitudePlural);
            }
        }

        // FormatSpoken.Standard (spoken digits: 3745.56 = three seven four five point five six)
        // FormatSpoken.Currency (4453.50 = four thousand four hundred fifty-three dollars and fifty cents)
        // FormatSpoken.Intelligently (3745.56 = three thousand seven hundred and forty-five point five six)

        public string MapNumber(string numberToMap, FormatSpoken formatSpoken)
        {
            StringBuilder sb = new StringBuilder();
            // Each digit maps to its own key and '.' maps to "point", while any other character is
            // ignored. Example: "3.5" gives the values for "3", "point" and "5".
            if (formatSpoken == FormatSpoken.Standard)
            {
                bool first = true;
                foreach (char c in numberToMap)
                {
                    if ((c >= '0') && (c <= '9'))
                    {
                        string mapBuffer = null;
                        try
                        {
                            mapBuffer = m_Map[c.ToString()];
                        }
                        catch (KeyNotFoundException)
                        {
                        }
                        if (mapBuffer != null) 
                        { 
                            if (!first)
                            {
                                sb.Append("," + mapBuffer);
                            }
                            else
                            {
                                first = false;
                                sb.Append(mapBuffer);
                            }
                        }
                    }
                    else if (c == '.')
                    {
                        string mapBuffer = null;
                        try
                        {
                            mapBuffer = m_Map["point"];
                        }
                        catch (KeyNotFoundException)
                        {
                        }
                        if (mapBuffer != null)
                        { 
                            if (!first)
                            {
                                sb.Append("," + mapBuffer);
                            }
                            else
                            {
                                first = false;
                                sb.Append(mapBuffer);
                            }
                        }
                    }
                }

            }

            if (formatSpoken == FormatSpoken.Currency)
            {
                string[] dollarsNcents = numberToMap.Split('.');
                // A whole part that is not an integer string, such as the empty part of ".50",
                // makes Convert.ToInt32 throw FormatException. Example split: 1234567 gives
                // iMillions 1, iThousands 234 and iDollars 567.
                int iDollars = Convert.ToInt32(dollarsNcents[0]);

                int iMillions = iDollars / 1000000;
                iDollars = iDollars % 1000000;
                int iThousands = iDollars / 1000;
                iDollars = iDollars % 1000;

                // With a point, the last group ends in "dollars_and" or "dollar_and" and the cents
                // follow. Without one, the amount ends in "dollars" or "dollar".
                if (dollarsNcents.Length > 1)
                {
                    MagnitudeHelper(sb, iMillions, "million", "million", false, false);
                    MagnitudeHelper(sb, iThousands, "thousand", "thousand", false, false);
                    // Once a higher group has been spoken, the last group takes the plural. So
                    // 1001 says "1","thousand","1","dollars" rather than "dollar".
                    if (iMillions > 0 || iThousands > 0)
                    {
                        MagnitudeHelper(sb, iDollars, "dollars_and", "dollar_and", true, true);
                    }
                    else
                    {
                        MagnitudeHelper(sb, iDollars, "dollars_and", "dollar_and", true, false);
                    }

                    // Cents are cut or padded to two digits, so ".5" is 50 cents and ".567" is 56.
                    // The value "50" is spoken as one key.
                    if (dollarsNcents[1].Length > 2)
                    {
                        dollarsNcents[1] = dollarsNcents[1].Substring(0, 2);
                    }
                    // No digits after the point are no cents: "" pads to "00".
                    while (dollarsNcents[1].Length < 2)
                    {
                        dollarsNcents[1] = dollarsNcents[1] + "0";
                    }
                    // The leading zero is dropped, so ".05" speaks "5" and then "cents". Only
                    // exactly 1 takes "cent".
                    iDollars = Convert.ToInt32(dollarsNcents[1]);
                    MapHelper(sb, iDollars.ToString());
                    if (iDollars == 1)
                    {
                        MapHelper(sb, "cent");
                    }
                    else
                    {
                        MapHelper(sb, "cents");
                    }
                }
                else
                {
                    MagnitudeHelper(sb, iMillions, "million", "million", false, false);
                    MagnitudeHelper(sb, iThousands, "thousand", "thousand", false, false);
                    if (iMillions > 0 || iThousands > 0)
                    {
                        MagnitudeHelper(sb, iDollars, "dollars", "dollar", true, true);
                    }
                    else
                    {
                        MagnitudeHelper(sb, iDollars, "dollars", "dollar", true, false);
                    }
                }
            }

            // Uses the same grouping as Currency, but the last group has empty magnitude words
            // that MapHelper skips. So 345 gives "3","hundred","45", and 1000 gives just
            // "1","thousand".
            if (formatSpoken == FormatSpoken.Intelligently)
            {
                string[] digits = numberToMap.Split('.');
                int iDigits = Convert.ToInt32(digits[0]);

                int iMillions = iDigits / 1000000;
                iDigits = iDigits % 1000000;
                int iThousands = iDigits / 1000;
                iDigits = iDigits % 1000;

                if (digits.Length > 1)
                {
                    MagnitudeHelper(sb, iMillions, "million", "million", false, false);
                    MagnitudeHelper(sb, iThousands, "thousand", "thousand", false, false);
                    if (iMillions > 0 || iThousands > 0)
                    {
                        MagnitudeHelper(sb, iDigits, "", "", true, true);
                    }
                    else
                    {
                        MagnitudeHelper(sb, iDigits, "", "", true, false);
                    }

                    // "point" is added even with no digits after it, so "12." gives "12","point".
                    // Non-digit characters after the point are skipped.
                    MapHelper(sb, "point");
                    foreach (char c in digits[1])
                    {
                        if ((c >= '0') && (c <= '9'))
                        {
                            MapHelper(sb, c.ToString());
                        }
                    }
                }
                else
                {
                    MagnitudeHelper(sb, iMillions, "million", "million", false, false);
                    MagnitudeHelper(sb, iThousands, "thousand", "thousand", false, false);
                    if (iMillions > 0 || iThousands > 0)
                    {
                        MagnitudeHelper(sb, iDigits, "", "", true, true);
                    }
                    else
                    {
                        MagnitudeHelper(sb, iDigits, "", "", true, false);
                    }
                }

            }


            // If formatSpoken matches none of the three branches, the result is an empty string.
            return sb.ToString();
        }
   }
}
