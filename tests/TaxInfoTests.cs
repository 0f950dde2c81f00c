/*
 * Tests the taxinfo program in two ways: by running its assembly with arguments and reading the
 * taxopen.txt, taxrep.txt and log files it leaves beside it, and by calling a COM object directly.
 * Each test first writes its own TaxCard.xml through Save, and every test uses the same files and
 * the process-wide console, so they depend on xUnit running one class's tests one at a time.
 * Report and Run are the two paths; FromHex turns the hex text both return into GB2312 text for
 * comparison.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Aisino.FTaxBase;
using Aisino.Fwkp.BaseService;
using Xunit;

namespace taxinfo.Tests
{
    public class TaxInfoTests
    {
        /// <summary>
        /// Save writes the card file, and the tests read the output files and the log folder, in
        /// this directory.
        /// </summary>
        static readonly String Dir = Path.GetDirectoryName(typeof(COM).Assembly.Location);
        static readonly String RepPath = Path.Combine(Dir, "taxrep.txt");
        static readonly String OpenPath = Path.Combine(Dir, "taxopen.txt");
        /// <summary>
        /// NewCard stores this as the card's password, so Open and Run succeed only when given it.
        /// </summary>
        const String Password = "pw-2026";

        // A card with special and ordinary invoices and every other kind enabled, and one entry
        // of each of the four kinds, each with its own dates and flags.
        static CardFile NewCard()
        {
            // CSQ = 1 and SSQ = 0 become the expected 是否到抄税期="True" and 是否到锁死期="False"; the
            // freight kind's three dates are given here as finished strings, not through CSDates.
            CardFile card = new CardFile
            {
                Password = Password,
                TaxCode = "913100001234567890",
                Corporation = "测试有限公司",
                CardClock = new DateTime(2026, 3, 4, 5, 6, 7),
                LastRepDate = new DateTime(2026, 2, 15, 10, 20, 30),
                RepDate = new DateTime(2026, 3, 1),
                QYLX = new QYLX { ISZYFP = true, ISPTFP = true, ISHY = true, ISJDC = true, ISPTFPDZ = true, ISPTFPJSP = true },
                StateInfo = new TaxStateInfo
                {
                    ICRepInfo = 1, ICBuyInv = 2, CSQ = 1,
                    HYLockedDate = "2026年03月20日", HYLastRepDate = "2026年02月11日14时05分", HYNextRepDate = "2026年03月05日"
                }
            };
            // Codes follow FPLX (0 special/ordinary, 12 vehicle, 41 roll, 51 electronic), and each
            // date list is in GetCSDate's order: last report, lock, report start. For example,
            // kind 0's "2026-03-16" is expected as 锁死日期="2026年03月16日".
            AddDates(card, 0, "2026-02-15 10:20", "2026-03-16", "2026-03-01");
            AddDates(card, 12, "2026-02-14 09:00", "2026-03-17", "2026-03-02");
            AddDates(card, 41, "2026-02-13 08:30", "2026-03-18", "2026-03-03");
            AddDates(card, 51, "2026-02-12 16:45", "2026-03-19", "2026-03-04");
            // Each kind sets a different one of the four flags, so the expected report shows 有 in
            // a different place for each kind.
            card.StateInfo.InvTypeInfo.Add(new InvTypeInfo { InvType = 11, JSPRepInfo = 1 });
            card.StateInfo.InvTypeInfo.Add(new InvTypeInfo { InvType = 12, JSPRepDone = 1 });
            card.StateInfo.InvTypeInfo.Add(new InvTypeInfo { InvType = 51, JSPBuyInv = 1 });
            card.StateInfo.InvTypeInfo.Add(new InvTypeInfo { InvType = 41, JSPRetInv = 1 });
            return card;
        }

        static void AddDates(CardFile card, int kind, params String[] dates)
        {
            // Removing first lets a test replace a kind's dates; an appended duplicate would be
            // hidden, since GetCSDate's Find returns the first match.
            card.CSDates.RemoveAll(d => d.Kind == kind);
            card.CSDates.Add(new CSDate { Kind = kind, Date = dates.ToList() });
        }

        static void Save(CardFile card)
        {
            using (FileStream fs = File.Create(Path.Combine(Dir, CardFile.FileName)))
            {
                new XmlSerializer(typeof(CardFile)).Serialize(fs, card);
            }
        }

        /// <summary>
        /// Runs the program's entry point in this AppDomain so its console output can be captured;
        /// the finally restores the console even when the program throws.
        /// </summary>
        static String Run(params String[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(COM).Assembly.Location, args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        static String FromHex(String hex)
        {
            // Two hex digits make each byte; an odd final digit is dropped.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return Encoding.GetEncoding("gb2312").GetString(bytes);
        }

        // The report of a card through COM, as XML; "" when GetDevInfo fails.
        static String Report(CardFile card)
        {
            // The card is saved before the COM object is created, so Open reads this card.
            Save(card);
            COM com = new COM();
            Assert.Equal("", com.Open(Password));
            try
            {
                return FromHex(com.GetDevInfo(""));
            }
            finally
            {
                // Closing in finally releases the card even when GetDevInfo or FromHex throws, so
                // the next Report can open it again.
                com.Close("");
            }
        }

        [Fact]
        public void MissingOrEmptyArgumentIsRejected()
        {
            // Covers no arguments and one empty argument; the stale report proves that a rejected
            // run removes an old taxrep.txt.
            foreach (String[] args in new[] { new String[0], new[] { "" } })
            {
                File.WriteAllText(RepPath, "stale");
                Run(args);
                Assert.Equal("运行参数错误", File.ReadAllText(OpenPath));
                Assert.False(File.Exists(RepPath));
            }
        }

        [Fact]
        public void WrongPasswordLeavesRetCode()
        {
            Save(NewCard());
            Run("not-the-password");
            // The expected text is the message followed by the return code, here "开卡失败2".
            Assert.Equal("开卡失败" + TaxCard.WrongPassword, File.ReadAllText(OpenPath));
            Assert.False(File.Exists(RepPath));
        }

        [Fact]
        public void ReportHoldsTheCardsState()
        {
            Save(NewCard());
            // A stale taxopen.txt proves that a successful run deletes it.
            File.WriteAllText(OpenPath, "stale");
            Run(Password);
            Assert.False(File.Exists(OpenPath));
            // The four flags are always in this order. The special/ordinary element takes them
            // from ICRepInfo = 1 and ICBuyInv = 2, which gives 有, 无, 有, 无, so any non-zero count
            // reads as 有.
            const String flags = " 报税资料=\"{0}\" 报税报志=\"{1}\" 购票信息=\"{2}\" 退票信息=\"{3}\" />";
            Assert.Equal("<?xml version=\"1.0\" encoding=\"gbk\" ?><ROOT>"
                + "<当前日期>2026-03-04</当前日期><税号>913100001234567890</税号><名称>测试有限公司</名称>"
                + "<专普票 是否到抄税期=\"True\" 是否到锁死期=\"False\" 锁死日期=\"2026年03月16日\" 上一报税日期=\"2026年02月15日10时20分\" 报税起始日期=\"2026年03月01日\""
                + String.Format(flags, "有", "无", "有", "无")
                + "<货运票  锁死日期=\"2026年03月20日\" 上一报税日期=\"2026年02月11日14时05分\" 报税起始日期=\"2026年03月05日\""
                + String.Format(flags, "有", "无", "无", "无")
                + "<机动车  锁死日期=\"2026年03月17日\" 上一报税日期=\"2026年02月14日09时00分\" 报税起始日期=\"2026年03月02日\""
                + String.Format(flags, "无", "有", "无", "无")
                + "<电子票  锁死日期=\"2026年03月19日\" 上一报税日期=\"2026年02月12日16时45分\" 报税起始日期=\"2026年03月04日\""
                + String.Format(flags, "无", "无", "有", "无")
                + "<卷式票  锁死日期=\"2026年03月18日\" 上一报税日期=\"2026年02月13日08时30分\" 报税起始日期=\"2026年03月03日\""
                + String.Format(flags, "无", "无", "无", "有")
                + "</ROOT>", FromHex(File.ReadAllText(RepPath)));
        }

        [Fact]
        public void RunWritesItsLogLinesToTheDaysLogFile()
        {
            Save(NewCard());
            // Only lines starting with "[" count as log lines. They are compared with the tail of
            // today's log, because earlier runs may have written to the same file.
            String[] printed = Run(Password).Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                .Where(line => line.StartsWith("[")).ToArray();
            String[] logged = File.ReadAllLines(Path.Combine(Dir, "log", DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.Equal(6, printed.Length);
            Assert.Equal(printed, logged.Skip(logged.Length - printed.Length));
        }

        [Fact]
        public void SpecialAndOrdinaryElementFollowsTheEnterpriseTypeAndDates()
        {
            CardFile card = NewCard();
            // With ISZYFP off but ISPTFP on, the element and its dates are still expected.
            card.QYLX.ISZYFP = false;
            Assert.Contains("<专普票 是否到抄税期=\"True\" 是否到锁死期=\"False\" 锁死日期=\"2026年03月16日\" 上一报税日期", Report(card));

            // Two dates, or no entry for kind 0, leave out 锁死日期 and 报税起始日期 without making the
            // report fail.
            AddDates(card, 0, "2026-02-15 10:20", "2026-03-16");
            Assert.Contains("是否到锁死期=\"False\" 上一报税日期", Report(card));
            card.CSDates.RemoveAll(d => d.Kind == 0);
            Assert.Contains("是否到锁死期=\"False\" 上一报税日期", Report(card));

            // With both flags off, the element is gone and the freight element follows the name
            // directly.
            card.QYLX.ISPTFP = false;
            String report = Report(card);
            Assert.DoesNotContain("专普票", report);
            Assert.Contains("<名称>测试有限公司</名称><货运票", report);
        }

        [Fact]
        public void KindElementsFollowTheirFlagsAndOtherKindsAddNothing()
        {
            CardFile card = NewCard();
            // With only ISZYFP left, each other kind keeps its element but only the four flags,
            // and none of its dates.
            card.QYLX = new QYLX { ISZYFP = true };
            // An entry for an unknown kind 2, placed first, must add no element and leave the
            // fixed kind order unchanged.
            card.StateInfo.InvTypeInfo.Insert(0, new InvTypeInfo { InvType = 2, JSPRepInfo = 1 });
            Assert.EndsWith("退票信息=\"无\" />"
                + "<货运票  报税资料=\"有\" 报税报志=\"无\" 购票信息=\"无\" 退票信息=\"无\" />"
                + "<机动车  报税资料=\"无\" 报税报志=\"有\" 购票信息=\"无\" 退票信息=\"无\" />"
                + "<电子票  报税资料=\"无\" 报税报志=\"无\" 购票信息=\"有\" 退票信息=\"无\" />"
                + "<卷式票  报税资料=\"无\" 报税报志=\"无\" 购票信息=\"无\" 退票信息=\"有\" /></ROOT>", Report(card));
        }

        [Fact]
        public void GetDevInfoFailsWithoutCardOrWithShortDates()
        {
            // GetDevInfo on a COM object that was never opened is expected to return "".
            Assert.Equal("", new COM().GetDevInfo(""));

            CardFile card = NewCard();
            // A kind whose date list has fewer than three dates makes the whole report fail, even
            // though the other kinds are complete.
            AddDates(card, 12, "2026-02-14 09:00", "2026-03-17");
            Assert.Equal("", Report(card));
        }

        [Fact]
        public void OpenRetriesAfterAFailureAndHoldsOneCardUntilClose()
        {
            Save(NewCard());
            COM com = new COM();
            // A failed Open can be retried with the same result until the right password succeeds.
            // After that, an Open with a wrong password still returns "", because the card is
            // already held. Only the first Close returns true.
            Assert.Equal("开卡失败" + TaxCard.WrongPassword, com.Open("not-the-password"));
            Assert.Equal("开卡失败" + TaxCard.WrongPassword, com.Open("not-the-password"));
            Assert.Equal("", com.Open(Password));
            Assert.Equal("", com.Open("not-the-password"));
            Assert.True(com.Close(""));
            Assert.False(com.Close(""));
        }
    }
}
