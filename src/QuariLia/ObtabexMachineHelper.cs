/*
 * Drives receiving and transferring stock into the bins of an Obtabex machine's crib. DoReceives
 * and DoTransfers filter the pending lists to this machine's crib, sort them with ProstockSorter
 * and group them by item and then by quantity. The user is prompted once per group, and on
 * confirmation an OpenCommandManager opens the bins. Each finished command comes back through
 * mgr_Success, which reports the outcome per bin through OnReceive. BinFilter supplies the SQL
 * that limits which bins are offered for receiving.
 */
using CommonResources;
using Csla.WORMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using ValviVik.ATR.BOL;
using ValviVik.ATR.Controls.Interfaces;
using ValviVik.ATR.Data;
using ValviVik.ATR.MachineManagement;
using ValviVik.CribMaster.BOL;
using ValviVik.CribMaster.BOL.Managers;
using ValviVik.CribMaster.BOL.Managers.Receiving;
using ValviVik.SystemControl.Framework.Expressions;
using ObtabexHardware;

namespace QuariLia
{
    public class ObtabexMachineHelper : ReceiveHelper, IObtabexHelper, IReceive
    {
        /// <summary>
        /// Orders records by item number, compared case-insensitively, and then by the hardware
        /// address of the target bin: element 1 first, then element 0. Rows for one item therefore
        /// stay together in address order.
        /// </summary>
        internal class ProstockSorter : Sorter
        {
            public override int Compare(STATION x, STATION y)
            {
                if (!string.Equals(x.Item, y.Item))
                {
                    return string.Compare(x.Item, y.Item, true);
                }
                string[] address = ObtabexHardwareInterface.StaticGetHardwareAddressFromCribBin(x.CribBin);
                string[] address2 = ObtabexHardwareInterface.StaticGetHardwareAddressFromCribBin(y.CribBin);
                if (!string.Equals(address[1], address2[1]))
                {
                    return string.Compare(address[1], address2[1]);
                }
                return string.Compare(address[0], address2[0]);
            }

            /// <summary>
            /// Uses the alternate receive bin when one is set, so ordering follows the bin that
            /// will actually be opened. Element 1 is compared only when both addresses have at
            /// least two parts; otherwise the comparison falls back to element 0.
            /// </summary>
            public override int Compare(ReceiveOneItem x, ReceiveOneItem y)
            {
                if (!string.Equals(x.Item, y.Item))
                {
                    return string.Compare(x.Item, y.Item, true);
                }
                string cribBin = !string.IsNullOrEmpty(x.AlternateCribBinForReceive) ? x.AlternateCribBinForReceive : x.CribBin;
                string cribBin2 = !string.IsNullOrEmpty(y.AlternateCribBinForReceive) ? y.AlternateCribBinForReceive : y.CribBin;

                string[] address = ObtabexHardwareInterface.StaticGetHardwareAddressFromCribBin(cribBin);
                string[] address2 = ObtabexHardwareInterface.StaticGetHardwareAddressFromCribBin(cribBin2);
                if (address.Length >= 2 && address2.Length >= 2 && !string.Equals(address[1], address2[1]))
                {
                    return string.Compare(address[1], address2[1]);
                }
                return string.Compare(address[0], address2[0]);
            }

            public override int Compare(TransferRequest x, TransferRequest y)
            {
                if (!string.Equals(x.ItemNumber, y.ItemNumber))
                {
                    return string.Compare(x.ItemNumber, y.ItemNumber, true);
                }
                string[] address = ObtabexHardwareInterface.StaticGetHardwareAddressFromCribBin(x.CribBinTo);
                string[] address2 = ObtabexHardwareInterface.StaticGetHardwareAddressFromCribBin(y.CribBinTo);
                if (!string.Equals(address[1], address2[1]))
                {
                    return string.Compare(address[1], address2[1]);
                }
                return string.Compare(address[0], address2[0]);
            }
        }

        public ObtabexMachineHelper() : base(new ProstockSorter())
        {

        }

        /// <summary>
        /// Maps every STATION row of the crib to its zone through the machine's hardware interface
        /// and removes duplicates. The Select is deferred, so Machine must be set and must hold an
        /// ObtabexHardwareInterface when the result is enumerated, not just when this method is
        /// called.
        /// </summary>
        public IEnumerable<int> GetZoneList(int crib)
        {
            IEnumerable<STATION> list = WORMapperBusinessBase<STATION>.GetReadOnlyList("Crib={0}", "CribBin", new object[] { crib });
            IEnumerable<int> zones = list.Select(s => ((ObtabexHardware.ObtabexHardwareInterface)Machine.HardwareInterface).GetZoneFromCribBin(s.CribBin)).Distinct();
            return zones;
        }

        public ObtabexMachine Machine { get; set; }

        public override void DoReceives()
        {
            // Groups by item number and description joined by a line break, so the prompt shows
            // both on separate lines.
            var itemGroups = _poList.Where(o => o.Crib == Machine.Crib && o.RecdQuantity > 0).OrderBy(r => r, _sorter).GroupBy(r => string.Format("{0}\r\n{1}", r.Item, r.ItemDescription));
            foreach (var items in itemGroups)
            {
                // Splitting by quantity lets one prompt cover every bin that takes the same
                // amount. For example, bins receiving 5, 5 and 2 of one item give two prompts: Qty
                // 5 into each of two bins, then Qty 2 into one bin.
                var qtyGroups = items.GroupBy(r => r.RecdQuantity);
                foreach (var qtys in qtyGroups)
                {
                    string txt = string.Format(ATRMessage.Please_place_Qty_0_of_items_1_into_each_bin, qtys.Key, items.Key);
                    // A bin group that the user declines is never queued, so no OnReceive is
                    // raised for those bins.
                    if (base.OnUserFeedbackRequest(txt))
                    {

                        // A fresh manager is created for each confirmed group, and its Success
                        // event routes each finished command to mgr_Success.
                        OpenCommandManager mgr = new OpenCommandManager(this);
                        mgr.Success += mgr_Success;
                        mgr.QueueBins(qtys);
                    }
                }
            }

        }

        public override void DoTransfers()
        {
            // Mirrors DoReceives, but keys on the destination crib and transfer quantity, and
            // sorts with a new ProstockSorter instance.
            var itemGroups = _transferList.Where(o => o.CribTo == Machine.Crib && o.TsfQuantity > 0).OrderBy(r => r, new ProstockSorter()).GroupBy(t => string.Format("{0}\r\n{1}", t.ItemNumber, t.Description1));
            foreach (var items in itemGroups)
            {
                var qtyGroups = items.GroupBy(r => r.TsfQuantity);
                foreach (var qtys in qtyGroups)
                {
                    string txt = string.Format(ATRMessage.Please_place_Qty_0_of_items_1_into_each_bin_1, qtys.Key, items.Key);
                    if (base.OnUserFeedbackRequest(txt))
                    {

                        OpenCommandManager mgr = new OpenCommandManager(this);
                        mgr.Success += mgr_Success;
                        mgr.QueueBins(qtys);
                    }
                }
            }
        }

        /// <summary>
        /// Commands that are not OpenCommand are ignored. States other than the four handled below
        /// raise no OnReceive.
        /// </summary>
        private void mgr_Success(ObtabexHardware.HardwareOpenCommand hoc)
        {
            OpenCommand command = hoc as OpenCommand;
            if(command == null)
            {
                return;
            }
            string crib_bin = command.CribBin;
            if (command.CurrentState == ObtabexHardware.CommandState.Failure)
            {
                // Prefers the detailed error text for the second line of the message and falls
                // back to the short message when no details exist.
                string lineTwo = string.IsNullOrEmpty(command.ErrorDetails) ? command.ErrorMessage : command.ErrorDetails;
                ATRLiteManager.Global.OnErrorMessage(String.Format("Unable to receive {0} items\r\n({1})\r\ninto {2}\n{3}", command.GetTotalQuantity(), command.GetItemNumber() + " : " + command.GetItemDescription(), crib_bin, lineTwo));
                OnReceive(crib_bin, false);
                return;
            }
            if (command.CurrentState == ObtabexHardware.CommandState.Excluded)
            {
                ATRLiteManager.Logger.WarnFormat("Carousel excluded by previous error: Unable to receive {0} items ({1}) into {2}", command.GetTotalQuantity(), command.GetItemNumber() + " : " + command.GetItemDescription(), crib_bin);
                OnReceive(crib_bin, false);
                return;
            }            
            if(command.CurrentState == ObtabexHardware.CommandState.UserCancel)
            {
                ATRLiteManager.Logger.WarnFormat("User cancelled: Unable to receive {0} items ({1}) into {2}", command.GetTotalQuantity(), command.GetItemNumber() + " : " + command.GetItemDescription(), crib_bin);
                OnReceive(crib_bin, false);
                return;
            }
            if(command.CurrentState == ObtabexHardware.CommandState.OPEN_BIN || command.CurrentState == ObtabexHardware.CommandState.BIN_CLOSED)
            {
                // Opening or closing the bin still counts as a failed receive when the command
                // carries an error message, so the transaction is not booked.
                bool success = String.IsNullOrEmpty(command.ErrorMessage);
                if(!success)
                    ATRLiteManager.Global.OnErrorMessage(String.Format(ATRMessage._0_Transaction_will_not_be_booked, command.ErrorMessage));
                OnReceive(crib_bin, success);
            }
        }

        /// <summary>
        /// Builds the filter for receivable bins. Example: cribs 1 and 3 configured as Obtabex
        /// machines without skip-issue give "((Crib=1) OR (Crib=3))" followed by the bin
        /// conditions. Further conditions require a three-part crib bin, an item, capacity above
        /// zero, and spare room or a null quantity.
        /// </summary>
        protected override string BinFilter()
        {
            SQLFilterBuilder cribs = new SQLFilterBuilder();
            // Acts as a flag that stays 0 until the first crib is added, which decides whether "
            // OR " is needed.
            int i = 0;
            cribs.Append("(");
            foreach (string key in ValviVik.ATR.BOL.Properties.Settings.Default.MyCribs)
            {
                bool skipissue = ValviVik.ATR.BOL.Properties.Settings.GetSkipIssue(key);
                Type type = ValviVik.ATR.BOL.Properties.Settings.GetMachineType(key);
                if (!skipissue && type == typeof(ObtabexMachine))
                {
                    if (i != 0)
                        cribs.Append(" OR ");
                    cribs.AppendFormat("(Crib={0})", key);
                    i = 1;
                }
            }
            cribs.Append(")");
            // With no matching crib, the clause becomes "Crib=0" instead of an empty "()", so the
            // SQL stays valid.
            if (i == 0)
                cribs = new SQLFilterBuilder("Crib=0");
            cribs.Append(string.Format(" AND CRIBBIN LIKE '{0}-{0}-{0}'", DatabaseHelper.LikeCharacter));
            cribs.Append(" AND (BINCAPACITY IS NOT NULL AND BINCAPACITY > 0 AND (BINQUANTITY IS NULL OR BINCAPACITY > BINQUANTITY)) AND ITEM IS NOT NULL");
            return cribs.ToString() + " AND (BinType IS NULL OR BinType <> 1) ";
        }

        /// <summary>
        /// The bins argument is not used; only the mode is passed on to SpecialReceive.
        /// </summary>
        public void Receive(List<string> bins, ReceiveModes mode)
        {
            base.SpecialReceive(mode);
        }

        /// <summary>
        /// Explicit interface member that forwards to the base class prompt, so IObtabexHelper
        /// callers share the same feedback path.
        /// </summary>
        bool IObtabexHelper.OnUserFeedbackRequest(string o)
        {
            return base.OnUserFeedbackRequest(o);
        }

        public bool IsLockerZone(int crib, int zone)
        {
            // Formats the crib as two digits. For example, crib 5 and zone 3 give the pattern
            // "05-3-L%".
            STATION station = WORMapperBusinessBase<ValviVik.ATR.Data.STATION>.GetFirst(String.Format("CRIBBIN LIKE '{0:00}-{1}-L%'", crib, zone));
            return station != null;
        }

        /// <summary>
        /// Removes only the first pending in-progress transaction whose crib bin matches, ignoring
        /// case; when nothing matches, nothing happens.
        /// </summary>
        public void RescindTransaction(string cribBin)
        {
            AtrLiteTrans trans = ATRLiteManager.Global.GetPendingTransactionsInProgress().Where(t => String.Equals(t.CribBin, cribBin,StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            if(trans != null)
            {
                ATRLiteManager.Global.RemovePendingTransaction(trans);
            }
        }


        #region IReceive Members

        /// <summary>
        /// Explicit IReceive event that adds and removes handlers directly on the base Received
        /// event.
        /// </summary>
        event ReceiveReporter IReceive.Received
        {
            add { base.Received += value; }
            remove { base.Received -= value; }
        }

        #endregion
    }
}
