// Stand-in for the Obtabex carousel and its driver (ObtabexHardware): no device is moved; each bin
// "opens" at once and the operator is asked to close it, so that the plug-in's commands run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObtabexHardware
{
    public enum CommandState
    {
        Queued,
        OPEN_BIN,
        BIN_CLOSED,
        UserCancel,
        Excluded,
        Failure
    }

    public class ObtabexHardwareInterface
    {
        // "01-2-005" (crib, carousel, position) gives { "005", "2", "01" }.
        public static string[] StaticGetHardwareAddressFromCribBin(string cribBin)
        {
            return cribBin.Split('-').Reverse().ToArray();
        }

        // The carousel number; 0 where it is not a number.
        public int GetZoneFromCribBin(string cribBin)
        {
            string[] address = StaticGetHardwareAddressFromCribBin(cribBin);
            int zone = 0;
            if (address.Length > 1)
                int.TryParse(address[1], out zone);
            return zone;
        }
    }

    public class HardwareOpenCommand
    {
        public HardwareOpenCommand(string cribBin)
        {
            CribBin = cribBin;
            Carousel = new ObtabexHardwareInterface().GetZoneFromCribBin(cribBin);
        }

        public event Action<HardwareOpenCommand> Done;

        public string CribBin { get; private set; }
        public int Carousel { get; private set; }
        public bool WaitForClose { get; set; }
        public bool IsNewItem { get; set; }
        public CommandState CurrentState { get; private set; }
        public string ErrorMessage { get; private set; }
        public string ErrorDetails { get; private set; }

        internal void Finish(CommandState state, string errorMessage)
        {
            CurrentState = state;
            ErrorMessage = errorMessage;
            if (Done != null)
                Done(this);
        }
    }

    public class HardwareOpenCommandManager
    {
        protected Dictionary<HardwareOpenCommand, bool> _commandIsDone;
        protected readonly object commandDoneLocker = new object();

        public event Action<HardwareOpenCommand> Success;

        protected void command_Done(HardwareOpenCommand command)
        {
            lock (commandDoneLocker)
            {
                _commandIsDone[command] = true;
            }
            if (Success != null)
                Success(command);
        }

        protected virtual bool currentCommand_RequestUserFeedback(string arg)
        {
            return false;
        }

        // Carousel by carousel in the order given. A carousel that is not a number (0) fails its
        // first bin and excludes the rest of its queue.
        protected virtual void ProcessQueue(IEnumerable<KeyValuePair<int, Queue<HardwareOpenCommand>>> list)
        {
            foreach (KeyValuePair<int, Queue<HardwareOpenCommand>> carousel in list)
            {
                bool failed = false;
                foreach (HardwareOpenCommand command in carousel.Value)
                {
                    if (failed)
                    {
                        command.Finish(CommandState.Excluded, null);
                    }
                    else if (carousel.Key == 0)
                    {
                        failed = true;
                        command.Finish(CommandState.Failure, String.Format("Carousel of bin {0} is not a number", command.CribBin));
                    }
                    else if (!command.WaitForClose)
                    {
                        command.Finish(CommandState.OPEN_BIN, null);
                    }
                    else
                    {
                        bool closed = currentCommand_RequestUserFeedback(String.Format("Close bin {0}?", command.CribBin));
                        command.Finish(closed ? CommandState.BIN_CLOSED : CommandState.UserCancel, null);
                    }
                }
            }
        }
    }
}
