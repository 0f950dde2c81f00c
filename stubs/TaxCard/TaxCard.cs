// Stand-in for the tax card, a device, and for its libraries, which are not to be had. The card
// is the file TaxCard.xml in the working directory (see CardFile.cs): every value given here
// comes from it. Only what taxinfo calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Aisino.Fwkp.BaseService;

namespace Aisino.FTaxBase
{
    public static class TaxCardFactory
    {
        public static TaxCard CreateTaxCard()
        {
            return new TaxCard();
        }
    }

    public class TaxCard
    {
        /// <summary>RetCode when there is no card file.</summary>
        public const int NoCard = 1;
        /// <summary>RetCode when the argument is not the card's password.</summary>
        public const int WrongPassword = 2;

        private CardFile card;

        public int RetCode { get; private set; }
        public String ErrCode { get; private set; }
        public TaxStateInfo StateInfo { get; private set; }

        public String TaxCode { get { return card.TaxCode; } }
        public String Corporation { get { return card.Corporation; } }
        public QYLX QYLX { get { return card.QYLX; } }
        public SQInfo SQInfo { get { return card.SQInfo; } }
        public DateTime LastRepDate { get { return card.LastRepDate; } }
        public DateTime RepDate { get { return card.RepDate; } }

        /// <summary>
        /// Opens the card only when the card file exists and x is its password.
        /// </summary>
        public bool TaxCardOpen(String x)
        {
            if (!File.Exists(CardFile.FileName))
            {
                return Fail(NoCard, "NOCARD");
            }
            CardFile file = CardFile.Load();
            if (file.Password != x)
            {
                return Fail(WrongPassword, "PASSWORD");
            }
            card = file;
            RetCode = 0;
            ErrCode = "0000";
            return true;
        }

        private bool Fail(int retCode, String errCode)
        {
            RetCode = retCode;
            ErrCode = errCode;
            return false;
        }

        public void GetStateInfo(bool refresh)
        {
            StateInfo = card.StateInfo;
        }

        public DateTime GetCardClock()
        {
            return card.CardClock;
        }

        /// <summary>
        /// The dates of one invoice kind: [0] last report, [1] lock date, [2] report start; null
        /// when the card lists none for it.
        /// </summary>
        public List<String> GetCSDate(int fplx)
        {
            CSDate dates = card.CSDates.Find(d => d.Kind == fplx);
            return dates == null ? null : dates.Date;
        }

        public void TaxCardClose()
        {
            card = null;
            StateInfo = null;
        }
    }

    /// <summary>
    /// The enterprise type: which invoice kinds it may issue.
    /// </summary>
    public class QYLX
    {
        public bool ISZYFP;
        public bool ISPTFP;
        public bool ISHY;
        public bool ISJDC;
        public bool ISPTFPDZ;
        public bool ISPTFPJSP;
    }

    public class SQInfo
    {
        [XmlElement]
        public List<PZSQType> PZSQType = new List<PZSQType>();
    }

    public class PZSQType
    {
    }

    /// <summary>
    /// The card's state. CSQ and SSQ are non-zero once the report or lock day is reached; the
    /// HY dates are the freight kind's, as the card gives them.
    /// </summary>
    public class TaxStateInfo
    {
        public int ICRepInfo;
        public int ICRepDone;
        public int ICBuyInv;
        public int ICRetInv;
        public int CSQ;
        public int SSQ;
        public String HYLockedDate;
        public String HYLastRepDate;
        public String HYNextRepDate;
        [XmlElement]
        public List<InvTypeInfo> InvTypeInfo = new List<InvTypeInfo>();
    }

    public class InvTypeInfo
    {
        public int InvType;
        public int JSPRepInfo;
        public int JSPRepDone;
        public int JSPBuyInv;
        public int JSPRetInv;
    }
}

namespace Aisino.Framework.Plugin.Core
{
    using Aisino.FTaxBase;

    public class TaxStateWrapper
    {
        private readonly TaxStateInfo info;

        public TaxStateWrapper(TaxStateInfo info)
        {
            this.info = info;
        }

        public bool IsCSQ { get { return info.CSQ != 0; } }
        public bool IsSSQ { get { return info.SSQ != 0; } }
        public String HYLockedDate { get { return info.HYLockedDate; } }
        public String HYLastRepDate { get { return info.HYLastRepDate; } }
        public String HYNextRepDate { get { return info.HYNextRepDate; } }
    }
}

namespace Aisino.Fwkp.BusinessObject
{
    /// <summary>
    /// Invoice kinds, by the codes that the card uses.
    /// </summary>
    public enum FPLX
    {
        ZYFP = 0,
        HYFP = 11,
        JDCFP = 12,
        JSFP = 41,
        DZFP = 51
    }
}
