/*
 * Downloads the URL in the first argument to a file and then as a string, printing both result
 * codes and the text; the third argument is the log path.
 */
using System;
using BadaLib;

namespace Esempio
{
    public class Program
    {
        // uso: Esempio.exe url pathFile logPath
        public static void Main(string[] args)
        {
            string lsTesto = "";

            Console.WriteLine("DownloadFile: " + Bada.DownloadFile(args[0], args[1], args[2]));
            Console.WriteLine("DownloadContentString: " + Bada.DownloadContentString(args[0], ref lsTesto, args[2]));
            Console.WriteLine(lsTesto);
        }
    }
}
