/*
 * Turns a group of receive or transfer lines into one OpenCommand per distinct bin. It sorts these
 * commands into per-carousel queues and hands the queues to the base ProcessQueue in ascending
 * carousel order. Each call resets _commandIsDone and marks every new command as not done under
 * commandDoneLocker. Each command's Done event is wired to command_Done. User prompts raised while
 * commands run are routed back through the owning ObtabexMachineHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValviVik.CribMaster.BOL.Managers;
using ValviVik.ATR.Data;
using ValviVik.CribMaster.BOL.Managers.Receiving;
using ObtabexHardware;
using ValviVik.ATR.BOL;

namespace QuariLia
{
    public class OpenCommandManager : HardwareOpenCommandManager
    {
        ObtabexMachineHelper _helper = null;

        public OpenCommandManager(ObtabexMachineHelper helper)
        {
            _helper = helper;
        }

        public void QueueBins(IEnumerable<TransferRequest> items)
        {
            Dictionary<int, Queue<HardwareOpenCommand>> queues = new Dictionary<int, Queue<HardwareOpenCommand>>();
            // Resets the done-tracking map, so state from any earlier call on this manager is
            // dropped.
            this._commandIsDone = new Dictionary<HardwareOpenCommand, bool>();
            List<string> bins = new List<string>();
            List<string> items_processed = new List<string>();
            foreach (TransferRequest r in items)
            {
                if (String.IsNullOrEmpty(r.ItemNumber))
                    continue;
                // The item is recorded before the quantity and duplicate-bin checks. An item whose
                // first line has zero quantity therefore still counts as seen, and its later
                // commands get IsNewItem false.
                bool newItem = !items_processed.Contains(r.ItemNumber);
                if (newItem)
                    items_processed.Add(r.ItemNumber);
                string theBin = r.CribBinTo;
                // Skips zero-quantity lines, and skips bins that already have a command, so each
                // destination bin is opened only once.
                if (r.TsfQuantity == 0 || bins.Contains(theBin))
                    continue;
                bins.Add(theBin);
                // Collects every line targeting this bin into one command. The lambda
                // re-enumerates items, so the sequence must be readable more than once.
                IEnumerable<TransferRequest> cmdItems = items.Where(o => o.CribBinTo.Equals(r.CribBinTo));
                OpenCommand cmd = new OpenCommand(new List<TransferRequest>(cmdItems), theBin);
                cmd.WaitForClose = true;
                cmd.IsNewItem = newItem;
                lock (commandDoneLocker)
                {
                    _commandIsDone[cmd] = false;
                }
                cmd.Done += new Action<HardwareOpenCommand>(command_Done);
                if (!queues.ContainsKey(cmd.Carousel))
                    queues.Add(cmd.Carousel, new Queue<HardwareOpenCommand>());
                // Commands for one carousel stay in input order within that carousel's queue.
                queues[cmd.Carousel].Enqueue(cmd);
            }

            var allQueues = queues.OrderBy(pair => pair.Key);
            ProcessQueue(allQueues);

        }

        public void QueueBins(IEnumerable<ReceiveOneItem> items)
        {
            Dictionary<int, Queue<HardwareOpenCommand>> queues = new Dictionary<int, Queue<HardwareOpenCommand>>();
            this._commandIsDone = new Dictionary<HardwareOpenCommand, bool>();
            List<string> bins = new List<string>();
            List<string> items_processed = new List<string>();
            foreach (ReceiveOneItem r in items)
            {
                if (String.IsNullOrEmpty(r.Item))
                    continue;
                bool newItem = !items_processed.Contains(r.Item);
                if (newItem)
                    items_processed.Add(r.Item);
                bool primary = String.IsNullOrEmpty(r.AlternateCribBinForReceive);
                // The alternate receive bin, when set, replaces the line's own bin as the bin to
                // open.
                string theBin = primary ? r.CribBin : r.AlternateCribBinForReceive;
                if (bins.Contains(theBin))
                    continue;
                bins.Add(theBin);
                // Gathers the lines that will actually be received into theBin. Example for bin B:
                // a line with CribBin B and no alternate is included, and so is a line with
                // CribBin A and alternate B. A line with CribBin B and alternate C is excluded,
                // because it goes to C. Both branches apply the same rule.
                IEnumerable<ReceiveOneItem> cmdItems = items.Where(o =>
                    primary ?
                        String.IsNullOrEmpty(o.AlternateCribBinForReceive) && o.CribBin.Equals(theBin) ||
                            (!theBin.Equals(o.CribBin) && theBin.Equals(o.AlternateCribBinForReceive)) :
                        (theBin.Equals(o.AlternateCribBinForReceive) ||
                        (o.CribBin.Equals(theBin) && String.IsNullOrEmpty(o.AlternateCribBinForReceive)))
                    );                
                
                OpenCommand cmd = new OpenCommand(new List<ReceiveOneItem>(cmdItems), theBin);
                cmd.IsNewItem = newItem;
                cmd.WaitForClose = true;
                lock (commandDoneLocker)
                {
                    _commandIsDone[cmd] = false;
                }
                cmd.Done += new Action<HardwareOpenCommand>(command_Done);
                if (!queues.ContainsKey(cmd.Carousel))
                    queues.Add(cmd.Carousel, new Queue<HardwareOpenCommand>());
                queues[cmd.Carousel].Enqueue(cmd);
                
            }
            var allQueues = queues.OrderBy(pair => pair.Key);
            ProcessQueue(allQueues);
        }

        /// <summary>
        /// Routes prompts raised by running commands to the helper's user feedback, and returns
        /// whether the user confirmed.
        /// </summary>
        protected override bool currentCommand_RequestUserFeedback(string arg)
        {
            return _helper.OnUserFeedbackRequest(arg);
        }

        protected override void ProcessQueue(IEnumerable<KeyValuePair<int, Queue<HardwareOpenCommand>>> list)
        {
            base.ProcessQueue(list);
        }
    }
}
