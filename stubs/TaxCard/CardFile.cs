// Part of the stand-in for the tax card (see TaxCard.cs): the card's contents, read from
// TaxCard.xml in the working directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Aisino.FTaxBase;

namespace Aisino.Fwkp.BaseService
{
    [XmlRoot("TaxCard")]
    public class CardFile
    {
        public const String FileName = "TaxCard.xml";

        public String Password;
        public String TaxCode;
        public String Corporation;
        public DateTime CardClock;
        public QYLX QYLX = new QYLX();
        public DateTime LastRepDate;
        public DateTime RepDate;
        [XmlElement("CSDate")]
        public List<CSDate> CSDates = new List<CSDate>();
        public SQInfo SQInfo = new SQInfo();
        public TaxStateInfo StateInfo = new TaxStateInfo();

        public static CardFile Load()
        {
            using (FileStream fs = File.OpenRead(FileName))
            {
                return (CardFile)new XmlSerializer(typeof(CardFile)).Deserialize(fs);
            }
        }
    }

    /// <summary>
    /// The dates of one invoice kind, in GetCSDate's order.
    /// </summary>
    public class CSDate
    {
        [XmlAttribute]
        public int Kind;
        [XmlElement("Date")]
        public List<String> Date = new List<String>();
    }
}
