// The host's part, and no more: it registers a crib as an Obtabex machine, starts QuariLia on it,
// asks the operator its prompts and shows what it reports. Arguments: database file, crib.
using System;
using System.Linq;
using log4net;
using log4net.Config;
using ObtabexHardware;
using QuariLia;
using ValviVik.ATR.BOL;
using ValviVik.ATR.BOL.Properties;
using ValviVik.ATR.Controls.Interfaces;
using ValviVik.ATR.Data;
using ValviVik.ATR.MachineManagement;
using ValviVik.CribMaster.BOL;
using ValviVik.CribMaster.BOL.Managers.Receiving;

namespace Example
{
    class Program
    {
        /// <summary>
        /// args[0] is the SQLite database file and args[1] the crib number. A missing argument
        /// throws IndexOutOfRangeException, and a crib that is not an integer throws
        /// FormatException before anything is registered.
        /// </summary>
        static void Main(string[] args)
        {
            DatabaseHelper.ConnectionString = "Data Source=" + args[0];
            int crib = int.Parse(args[1]);
            // Settings are keyed by the crib argument exactly as typed, while the machine gets the
            // parsed number, so "01" registers the key "01" for crib 1.
            Settings.Default.MyCribs.Add(args[1]);
            Settings.Default.MachineTypes[args[1]] = typeof(ObtabexMachine);
            // Configures log4net's basic console output for the repository of the assembly that
            // holds ATRLiteManager.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(ATRLiteManager).Assembly));

            ObtabexMachineHelper helper = new ObtabexMachineHelper();
            helper.Machine = new ObtabexMachine { Crib = crib, HardwareInterface = new ObtabexHardwareInterface() };
            helper.UserFeedbackRequest += question =>
            {
                // Only an exact "y" counts as yes. "Y", " y" and end of input (null) all count as
                // no.
                Console.WriteLine("{0} [y/n]", question);
                return Console.ReadLine() == "y";
            };
            ((IReceive)helper).Received += (cribBin, success) => Console.WriteLine("Received {0}: {1}", cribBin, success);
            ATRLiteManager.Global.ErrorMessage += message => Console.WriteLine("Error: {0}", message);
            // This is the same helper, used through IObtabexHelper for the calls that the host's
            // screens make.
            IObtabexHelper screen = helper;

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A line is a command word followed by colon-separated fields. For example,
                // "receive A:3:01-1-009:01-1-001" gives one part, { "A", "3", "01-1-009",
                // "01-1-001" }: item A, quantity 3, bin 01-1-009 and alternate bin 01-1-001.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[][] parts = words.Skip(1).Select(w => w.Split(':')).ToArray();
                // An empty line gives null and, like an unknown word, matches no case and is
                // skipped.
                switch (words.FirstOrDefault())
                {
                    case "receive":
                        // Each part needs at least three fields. Fewer fields, or a quantity that
                        // is not an integer, throws and ends the program.
                        helper.Receive(parts.Select(p => new ReceiveOneItem { Crib = crib, Item = p[0], RecdQuantity = int.Parse(p[1]), CribBin = p[2], AlternateCribBinForReceive = p.Length > 3 ? p[3] : null }).ToList());
                        break;
                    case "transfer":
                        // Transfer parts are item:quantity:bin, and any fourth field is ignored.
                        helper.Transfer(parts.Select(p => new TransferRequest { CribTo = crib, ItemNumber = p[0], TsfQuantity = int.Parse(p[1]), CribBinTo = p[2] }).ToList());
                        break;
                    case "special":
                        // Any second word other than "transfer" selects Receive. With no second
                        // word, words[1] throws.
                        screen.Receive(null, words[1] == "transfer" ? ReceiveModes.Transfer : ReceiveModes.Receive);
                        break;
                    case "zones":
                        Console.WriteLine(String.Join(" ", screen.GetZoneList(crib)));
                        break;
                    case "locker":
                        Console.WriteLine(screen.IsLockerZone(crib, int.Parse(words[1])));
                        break;
                    case "rescind":
                        screen.RescindTransaction(words[1]);
                        Console.WriteLine("Pending: {0}", String.Join(" ", ATRLiteManager.Global.GetPendingTransactionsInProgress().Select(t => t.CribBin)));
                        break;
                }
            }
        }
    }
}
