// Stand-in for the host, ValviVik CribMaster ATR: the types that QuariLia uses, with the host's
// receive helper, settings and pending transactions held in memory, so that the plug-in can run.
using System;
using System.Collections.Generic;
using System.Linq;
using Csla.WORMapper;
using log4net;
using ValviVik.ATR.BOL;
using ValviVik.ATR.Data;
using ValviVik.CribMaster.BOL.Managers.Receiving;

namespace CommonResources
{
    public static class ATRMessage
    {
        public const string Please_place_Qty_0_of_items_1_into_each_bin = "Please place {0} of\r\n{1}\r\ninto each bin";
        public const string Please_place_Qty_0_of_items_1_into_each_bin_1 = "Please place {0} of\r\n{1}\r\ninto each bin to transfer";
        public const string _0_Transaction_will_not_be_booked = "{0}\r\nTransaction will not be booked";
    }
}

namespace ValviVik.ATR.Data
{
    public class STATION : WORMapperBusinessBase<STATION>
    {
        public string CribBin { get; set; }
        public int Crib { get; set; }
        public string Item { get; set; }
        public int BinQuantity { get; set; }
        public int BinCapacity { get; set; }
    }

    public class TransferRequest
    {
        public string ItemNumber { get; set; }
        public string Description1 { get; set; }
        public int CribTo { get; set; }
        public string CribBinTo { get; set; }
        public int TsfQuantity { get; set; }
    }
}

namespace ValviVik.ATR.BOL
{
    public class AtrLiteTrans
    {
        public string CribBin { get; set; }
    }

    public class ATRLiteManager
    {
        public static ATRLiteManager Global = new ATRLiteManager();
        public static readonly ILog Logger = LogManager.GetLogger(typeof(ATRLiteManager));

        List<AtrLiteTrans> _pending = new List<AtrLiteTrans>();

        // The host shows these messages to the operator.
        public event Action<string> ErrorMessage;

        public void OnErrorMessage(string message)
        {
            if (ErrorMessage != null)
                ErrorMessage(message);
        }

        public void AddPendingTransaction(AtrLiteTrans trans)
        {
            _pending.Add(trans);
        }

        public List<AtrLiteTrans> GetPendingTransactionsInProgress()
        {
            return new List<AtrLiteTrans>(_pending);
        }

        public void RemovePendingTransaction(AtrLiteTrans trans)
        {
            _pending.Remove(trans);
        }
    }
}

namespace ValviVik.ATR.BOL.Properties
{
    // The host's per-crib settings, which the host fills.
    public class Settings
    {
        public static Settings Default = new Settings();

        public List<string> MyCribs = new List<string>();
        public List<string> SkipIssueCribs = new List<string>();
        public Dictionary<string, Type> MachineTypes = new Dictionary<string, Type>();

        public static bool GetSkipIssue(string crib)
        {
            return Default.SkipIssueCribs.Contains(crib);
        }

        public static Type GetMachineType(string crib)
        {
            Type type;
            Default.MachineTypes.TryGetValue(crib, out type);
            return type;
        }
    }
}

namespace ValviVik.ATR.Controls.Interfaces
{
    public interface IReceive
    {
        event ReceiveReporter Received;
    }

    // What the host's Obtabex screens call.
    public interface IObtabexHelper
    {
        bool OnUserFeedbackRequest(string o);
        IEnumerable<int> GetZoneList(int crib);
        bool IsLockerZone(int crib, int zone);
        void RescindTransaction(string cribBin);
        void Receive(List<string> bins, ReceiveModes mode);
    }
}

namespace ValviVik.ATR.MachineManagement
{
    public class ObtabexMachine
    {
        public int Crib { get; set; }
        public object HardwareInterface { get; set; }
    }
}

namespace ValviVik.CribMaster.BOL.Managers
{
    public abstract class Sorter : IComparer<STATION>, IComparer<ReceiveOneItem>, IComparer<TransferRequest>
    {
        public abstract int Compare(STATION x, STATION y);
        public abstract int Compare(ReceiveOneItem x, ReceiveOneItem y);
        public abstract int Compare(TransferRequest x, TransferRequest y);
    }
}

namespace ValviVik.CribMaster.BOL.Managers.Receiving
{
    public class ReceiveOneItem
    {
        public int Crib { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public string CribBin { get; set; }
        public string AlternateCribBinForReceive { get; set; }
        public int RecdQuantity { get; set; }
    }

    public delegate void ReceiveReporter(string cribBin, bool success);

    public enum ReceiveModes
    {
        Receive,
        Transfer
    }

    public abstract class ReceiveHelper
    {
        protected Sorter _sorter;
        protected List<ReceiveOneItem> _poList;
        protected List<TransferRequest> _transferList;

        protected ReceiveHelper(Sorter sorter)
        {
            _sorter = sorter;
        }

        public event ReceiveReporter Received;

        // The host asks the operator and answers yes or no; no answer is no.
        public event Func<string, bool> UserFeedbackRequest;

        public abstract void DoReceives();
        public abstract void DoTransfers();
        protected abstract string BinFilter();

        // The host's entries: the purchase-order lines and the transfer requests to put away.
        public void Receive(List<ReceiveOneItem> items)
        {
            _poList = items;
            DoReceives();
        }

        public void Transfer(List<TransferRequest> requests)
        {
            _transferList = requests;
            DoTransfers();
        }

        public bool OnUserFeedbackRequest(string message)
        {
            return UserFeedbackRequest != null && UserFeedbackRequest(message);
        }

        protected void OnReceive(string cribBin, bool success)
        {
            if (success)
                ATRLiteManager.Global.AddPendingTransaction(new AtrLiteTrans { CribBin = cribBin });
            if (Received != null)
                Received(cribBin, success);
        }

        // Fills each bin that BinFilter() selects up to its capacity.
        protected void SpecialReceive(ReceiveModes mode)
        {
            List<STATION> bins = WORMapperBusinessBase<STATION>.GetReadOnlyList(BinFilter(), null, null).OrderBy(s => s, _sorter).ToList();
            if (mode == ReceiveModes.Receive)
                Receive(bins.Select(s => new ReceiveOneItem { Crib = s.Crib, Item = s.Item, CribBin = s.CribBin, RecdQuantity = s.BinCapacity - s.BinQuantity }).ToList());
            else
                Transfer(bins.Select(s => new TransferRequest { CribTo = s.Crib, ItemNumber = s.Item, CribBinTo = s.CribBin, TsfQuantity = s.BinCapacity - s.BinQuantity }).ToList());
        }
    }
}
