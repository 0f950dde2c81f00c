/*
 * Wraps one tax card handle for a caller that opens it, reads a status report and closes it. Open
 * creates and opens the card through TaxCardFactory and keeps it in TaxCardInstance. GetDevInfo
 * then reads the card's state and builds a GBK-declared XML report of date, tax code, name and
 * per-invoice-type reporting and lock status, which it returns hex-encoded. Close releases the
 * card. GetDevInfo needs a successful Open first, and Close must run before Open will create a
 * fresh card, because Open does nothing more while a card is held.
 */
using System;
using Aisino.FTaxBase;
using System.Collections.Generic;
using Aisino.Fwkp.BusinessObject;
using System.Text;
using Aisino.Framework.Plugin.Core;
using System.Reflection;
using System.IO;
using System.Security;

namespace taxinfo
{
    class COM
    {

        /// <summary>
        /// Null whenever no card is open; Open sets it, and Close or a failed Open sets it back to
        /// null.
        /// </summary>
        TaxCard TaxCardInstance = null;
        /// <summary>
        /// Both this and taxStateWrapper are rebuilt from the card on every GetDevInfo call and are
        /// only read within that call.
        /// </summary>
        TaxStateInfo taxStateInfo = null;

        TaxStateWrapper taxStateWrapper;
        /// <summary>
        /// Opens the card at most once per instance. Returns "" on success or when a card is
        /// already held. Otherwise returns text starting with 开卡失败, followed by the card's RetCode
        /// or the exception message, and holds no card, so a later call opens again.
        /// </summary>
        public String Open(String x)
        {
            try
            {
                MyLogUtil.WriteLog("Open:"+x);
                  
  
                // Makes relative paths used afterwards resolve against the folder holding this
                // assembly rather than the host process's directory; it runs on every call, even
                // when a card is already held.
                Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (TaxCardInstance == null)
                {

                    TaxCardInstance = TaxCardFactory.CreateTaxCard();
                    // x is passed straight to TaxCardOpen; false means the card did not open, and
                    // RetCode and ErrCode carry the details that are logged.
                    bool RetVal = TaxCardInstance.TaxCardOpen(x);
                    MyLogUtil.WriteLog("Open  RetCode=" + TaxCardInstance.RetCode + " ErrCode=" + TaxCardInstance.ErrCode);

                    if (!RetVal)
                    {
                        MyLogUtil.WriteLog("Open:开卡失败" + TaxCardInstance.ErrCode);
                        String failed = "开卡失败" + TaxCardInstance.RetCode;
                        TaxCardInstance = null;
                        return failed;
                    }
                    else
                    {
                        MyLogUtil.WriteLog("Open:开卡成功 ok ");
                        return "";
                    }


                }
                return "";
            }
            catch (Exception e)
            {
                MyLogUtil.WriteLog(e);
                TaxCardInstance = null;
                return "开卡失败"+e.Message;
            }
        }
        /// <summary>
        /// With no card open, TaxCardInstance is null, the first call throws and the catch returns
        /// "", so an empty string signals any failure. A successful call never returns empty,
        /// because the XML always holds at least the declaration and ROOT.
        /// </summary>
        public String GetDevInfo(String x)
        {
            MyLogUtil.WriteLog("enter GetDevInfo:" + x);
            try
            {
            TaxCardInstance.GetStateInfo(false);

            List<PZSQType> PZSQlist = TaxCardInstance.SQInfo.PZSQType;
            taxStateInfo = TaxCardInstance.StateInfo;
            taxStateWrapper = new TaxStateWrapper(taxStateInfo);
            List<InvTypeInfo> invInfoType = taxStateInfo.InvTypeInfo;
            string result = "<?xml version=\"1.0\" encoding=\"gbk\" ?>" + "<ROOT>";
            string report = "";
            string today = TaxCardInstance.GetCardClock().ToString("yyyy-MM-dd");
            result = result + "<当前日期>"+today+"</当前日期>";
            result=result+"<税号>"+TaxCardInstance.TaxCode+"</税号>";
            // Only the company name goes through SecurityElement.Escape, so characters such as &
            // or < in it become entities before entering the XML text.
            result=result+"<名称>"+SecurityElement.Escape(TaxCardInstance.Corporation)+"</名称>";
            List<String> CSDates = null;
            // This element appears once, only when the card has either of these two invoice kinds.
            // Its lock date comes from the ZYFP list and is added only when that list has exactly
            // three entries, index 1 being the lock date.
            if (TaxCardInstance.QYLX.ISZYFP || TaxCardInstance.QYLX.ISPTFP)
            {
                report = "<专普票" + " 是否到抄税期=\"" + taxStateWrapper.IsCSQ.ToString() + "\"";
                report = report + " 是否到锁死期=\"" + taxStateWrapper.IsSSQ.ToString() + "\"";
                CSDates = TaxCardInstance.GetCSDate((int)FPLX.ZYFP);
                if ((CSDates != null && CSDates.Count == 3))
                {
                    report = report + " 锁死日期=\"" + Convert.ToDateTime(CSDates[1]).ToString("yyyy年MM月dd日") + "\"";
                }
                report = report + " 上一报税日期=\"" + TaxCardInstance.LastRepDate.ToString("yyyy年MM月dd日HH时mm分") + "\"";
                report = report + " 报税起始日期=\"" + TaxCardInstance.RepDate.ToString("yyyy年MM月dd日") + "\"";
                // Each flag prints 无 when zero and 有 for any other value, so 2 also gives 有.
                report = report + " 报税资料=\"" + (taxStateInfo.ICRepInfo == 0 ? "无" : "有") + "\"";
                report = report + " 报税报志=\"" + (taxStateInfo.ICRepDone == 0 ? "无" : "有") + "\"";
                report = report + " 购票信息=\"" + (taxStateInfo.ICBuyInv == 0 ? "无" : "有") + "\"";
                report = report + " 退票信息=\"" + (taxStateInfo.ICRetInv == 0 ? "无" : "有") + "\" />";
                result = result + report;
            }



            // Each entry is checked against four invoice types, so one entry adds at most one
            // element, and entries of other types add nothing. Date attributes appear only when
            // the matching QYLX flag is set.
            foreach (InvTypeInfo invInfo in invInfoType)
            {
                if (invInfo.InvType == (int)FPLX.HYFP)
                {
                    report = "<货运票 ";
                    if (TaxCardInstance.QYLX.ISHY)
                    {
                        CSDates = TaxCardInstance.GetCSDate((int)FPLX.DZFP);
                        // Freight dates are taken as preformatted values from taxStateWrapper
                        // rather than parsed from a GetCSDate list.
                        report = report + " 锁死日期=\"" + taxStateWrapper.HYLockedDate + "\"";/*0.4锁死日期*/
                        report = report + " 上一报税日期=\"" + taxStateWrapper.HYLastRepDate + "\"";/*0.5上一报税日期*/
                        report = report + " 报税起始日期=\"" + taxStateWrapper.HYNextRepDate + "\"";/*0.5报税起始日期*/
                    }
                    report = report + " 报税资料=\"" + (invInfo.JSPRepInfo == 0 ? "无" : "有") + "\"";/*0.1报税资料*/
                    report = report + " 报税报志=\"" + (invInfo.JSPRepDone == 0 ? "无" : "有") + "\"";/*0.1报税报志*/
                    report = report + " 购票信息=\"" + (invInfo.JSPBuyInv == 0 ? "无" : "有") + "\"";/*0.1购票信息*/
                    report = report + " 退票信息=\"" + (invInfo.JSPRetInv == 0 ? "无" : "有") + "\" />";/*0.1退票信息*/
                    result = result + report;
                }
                if (invInfo.InvType == (int)FPLX.JDCFP)
                {
                    report = "<机动车 ";
                    if (TaxCardInstance.QYLX.ISJDC)
                    {
                        // The list is read by position: index 0 is the last report time, 1 the
                        // lock date and 2 the report start date, each parsed with
                        // Convert.ToDateTime and reformatted in Chinese date form. An index past
                        // the list's end throws, and the outer catch then turns the whole result
                        // into "".
                        CSDates = TaxCardInstance.GetCSDate((int)FPLX.JDCFP);
                        report = report + " 锁死日期=\"" + Convert.ToDateTime(CSDates[1]).ToString("yyyy年MM月dd日") + "\"";/*0.4锁死日期*/
                        report = report + " 上一报税日期=\"" + Convert.ToDateTime(CSDates[0]).ToString("yyyy年MM月dd日HH时mm分") + "\"";/*0.5上一报税日期*/
                        report = report + " 报税起始日期=\"" + Convert.ToDateTime(CSDates[2]).ToString("yyyy年MM月dd日") + "\"";/*0.5报税起始日期*/
                    }
                    report = report + " 报税资料=\"" + (invInfo.JSPRepInfo == 0 ? "无" : "有") + "\"";/*0.1报税资料*/
                    report = report + " 报税报志=\"" + (invInfo.JSPRepDone == 0 ? "无" : "有") + "\"";/*0.1报税报志*/
                    report = report + " 购票信息=\"" + (invInfo.JSPBuyInv == 0 ? "无" : "有") + "\"";/*0.1购票信息*/
                    report = report + " 退票信息=\"" + (invInfo.JSPRetInv == 0 ? "无" : "有") + "\" />";/*0.1退票信息*/
                    result = result + report;
                }
                if (invInfo.InvType == (int)(FPLX.DZFP))
                {
                    report = "<电子票 ";
                    if (TaxCardInstance.QYLX.ISPTFPDZ)
                    {
                        CSDates = TaxCardInstance.GetCSDate((int)FPLX.DZFP);
                        report = report + " 锁死日期=\"" + Convert.ToDateTime(CSDates[1]).ToString("yyyy年MM月dd日") + "\"";/*0.4锁死日期*/
                        report = report + " 上一报税日期=\"" + Convert.ToDateTime(CSDates[0]).ToString("yyyy年MM月dd日HH时mm分") + "\"";/*0.5上一报税日期*/
                        report = report + " 报税起始日期=\"" + Convert.ToDateTime(CSDates[2]).ToString("yyyy年MM月dd日") + "\"";/*0.5报税起始日期*/
                    }
                    report = report + " 报税资料=\"" + (invInfo.JSPRepInfo == 0 ? "无" : "有") + "\"";/*0.1报税资料*/
                    report = report + " 报税报志=\"" + (invInfo.JSPRepDone == 0 ? "无" : "有") + "\"";/*0.1报税报志*/
                    report = report + " 购票信息=\"" + (invInfo.JSPBuyInv == 0 ? "无" : "有") + "\"";/*0.1购票信息*/
                    report = report + " 退票信息=\"" + (invInfo.JSPRetInv == 0 ? "无" : "有") + "\" />";/*0.1退票信息*/
                    result = result + report;
                }

                if (invInfo.InvType == (int)(FPLX.JSFP))
                {
                    report = "<卷式票 ";
                    if (TaxCardInstance.QYLX.ISPTFPJSP)
                    {
                        CSDates = TaxCardInstance.GetCSDate((int)FPLX.JSFP);
                        report = report + " 锁死日期=\"" + Convert.ToDateTime(CSDates[1]).ToString("yyyy年MM月dd日") + "\"";/*0.4锁死日期*/
                        report = report + " 上一报税日期=\"" + Convert.ToDateTime(CSDates[0]).ToString("yyyy年MM月dd日HH时mm分") + "\"";/*0.5上一报税日期*/
                        report = report + " 报税起始日期=\"" + Convert.ToDateTime(CSDates[2]).ToString("yyyy年MM月dd日") + "\"";/*0.5报税起始日期*/
                    }
                    report = report + " 报税资料=\"" + (invInfo.JSPRepInfo == 0 ? "无" : "有") + "\"";/*0.1报税资料*/
                    report = report + " 报税报志=\"" + (invInfo.JSPRepDone == 0 ? "无" : "有") + "\"";/*0.1报税报志*/
                    report = report + " 购票信息=\"" + (invInfo.JSPBuyInv == 0 ? "无" : "有") + "\"";/*0.1购票信息*/
                    report = report + " 退票信息=\"" + (invInfo.JSPRetInv == 0 ? "无" : "有") + "\" />";/*0.1退票信息*/
                    result = result + report;
                }
            }
            result = result + "</ROOT>";
            MyLogUtil.WriteLog(result);
                
       
            // The caller gets hex text, not XML; the plain XML appears only in the log line above.
            return getstr(result);
        }
            catch(Exception e){                MyLogUtil.WriteLog(e);
          return "";}
          }
        /// <summary>
        /// Encodes s as GB2312 bytes and appends each byte as lowercase hex with no padding or
        /// separator, so 0x3C becomes 3c but 0x0A becomes just a.
        /// </summary>
        private string StringToHexString(string s, Encoding encode)
        {
            byte[] b = Encoding.GetEncoding("gb2312").GetBytes(s);//按照gb2312编码将string变为字节数组
            string result = string.Empty;
            for (int i = 0; i < b.Length; i++)//逐字节变为16进制字符
            {
                result += Convert.ToString(b[i], 16);
            }
            return result;
        }

        private string getstr(string input)
        {
            return StringToHexString(input, Encoding.UTF8);
        }
        /// <summary>
        /// Returns true only when a card was held and has now been closed and cleared, so the next
        /// Open creates a new one; with nothing open it returns false.
        /// </summary>
        public bool Close(String x)
        {
            if (TaxCardInstance != null)
            {
                TaxCardInstance.TaxCardClose();
                TaxCardInstance = null;

                return true;
            }

            return false;
        }
    }
}
