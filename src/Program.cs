/*
 * Opens a device named by the first command-line argument, fetches its info report and writes it
 * to taxrep.txt beside the executable. Argument or open errors go to taxopen.txt instead. Both
 * files are deleted first, so a leftover file never comes from an earlier run.
 */
using Aisino.Fwkp.BaseService;
using System;
using System.IO;
using System.Reflection;

namespace taxinfo
{
    class Program
    {
        // 写文件
        public static void Write(String path, String content)
        {
            // FileMode.Create truncates an existing file, so each call replaces the content
            // instead of appending.
            FileStream fs = new FileStream(path, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.Write(content);
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        static void Main(string[] args)
        {
            // 报告路径
            String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\taxrep.txt";
            // File.Delete does not throw when the file is absent, so a first run works.
            System.IO.File.Delete(path);
            String open_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\taxopen.txt";
            System.IO.File.Delete(open_path);
            
            // 参数校验
            if (args.Length == 0)
            {
                Write(open_path, "运行参数错误");
                return;
            }
            // An empty first argument is rejected like a missing one, since it is what Open
            // receives.
            if ("".Equals(args[0])) 
            {
                Write(open_path, "运行参数错误");
                return;
            }
            Console.WriteLine("======args============");
            Console.WriteLine("args[0]=" + args[0]);
            foreach (var arg in args)
            {
                Console.WriteLine(arg);
            }
            Console.WriteLine("======args============");
            // 日志
            MyLogUtil.WriteLog("filename=" + path);
            if (args.Length >= 0)
            {
                // 打开设备
                COM com = new COM();
                String errorMsg = com.Open(args[0]);
                Console.WriteLine(errorMsg);
                // Open signals success with an empty string; any other text is the error message.
                if ("".Equals(errorMsg))
                {
                    // 获取报告
                    String result = com.GetDevInfo("");
                    // 写报告到文件
                    Write(path, result);
                    System.Console.WriteLine(result);
                } else
                {
                    Write(open_path, errorMsg);
                }

                com.Close("");
            }
        }
    }
}
