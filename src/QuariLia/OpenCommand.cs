/*
 * Carries one bin-open request for the hardware, together with either the receive lines or the
 * transfer lines to be placed in that bin. Each constructor fills one list, and the other list
 * stays null. The Get methods check which list is populated and then read from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValviVik.CribMaster.BOL.Managers.Receiving;
using ValviVik.CribMaster.BOL.Managers;
using ValviVik.ATR.Data;
using ValviVik.ATR.Controls.Interfaces;

namespace QuariLia
{
    public class OpenCommand : ObtabexHardware.HardwareOpenCommand
    {
        public OpenCommand(List<ReceiveOneItem> items, string cribBin) : base(cribBin)
        {
            
            // Copies the caller's items into a new list, so later changes to the source list do
            // not alter this command.
            this.ReceiveItems = new List<ReceiveOneItem>();
            this.ReceiveItems.AddRange(items);
            
        }

        public OpenCommand(List<TransferRequest> items, string cribBin) : base(cribBin)
        {

            this.TransferItems = new List<TransferRequest>();
            this.TransferItems.AddRange(items);

        }

        public List<ReceiveOneItem> ReceiveItems { get; private set; }
        public List<TransferRequest> TransferItems { get; private set; }

        /// <summary>
        /// Sums transfer quantities when no receive list exists; otherwise it sums the receive
        /// quantities.
        /// </summary>
        public int GetTotalQuantity()
        {
            if(ReceiveItems == null)
            {
                return this.TransferItems.Sum(t => t.TsfQuantity);
            }
            return this.ReceiveItems.Sum(r => r.RecdQuantity);
        }

        /// <summary>
        /// Reads only the first line of the populated list, which relies on every line of a command
        /// sharing one item.
        /// </summary>
        public string GetItemNumber()
        {
            if (this.ReceiveItems == null || this.ReceiveItems.Count <= 0)
            {
                return TransferItems[0].ItemNumber;
            }            
            
            return ReceiveItems[0].Item;
        }

        public string GetItemDescription()
        {
            if (this.ReceiveItems == null || this.ReceiveItems.Count <= 0)
            {
                return TransferItems[0].Description1;
            }
            return ReceiveItems[0].ItemDescription;
        }

    }
}
