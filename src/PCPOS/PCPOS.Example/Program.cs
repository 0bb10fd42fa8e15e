using System;

namespace MelsaNex.PCPOS.Example
{
    // Connects to the terminal as PCPOS.dll.config says, makes a purchase of the amount
    // on the command line and prints ActiviX's JSON answer.
    static class Program
    {
        static int Main(string[] args)
        {
            var pos = new ActiviX();
            if (!pos.InitBySettingFile())
            {
                Console.WriteLine("The POS terminal can't be reached.");
                return 1;
            }
            // With no argument the purchase is of 1000. The JSON is printed as ActiviX returns it.
            Console.WriteLine(pos.Purchase("example", args.Length > 0 ? args[0] : "1000", true, "", "", ""));
            return 0;
        }
    }
}
