// Stand-in for the line controller link (JALRAVIO.Cpp), a PLC that is not here: every signal
// sent to it is logged to Log/cpp/cpp.log and recorded in Signals. Trigger and ReceiveCellInfo
// stand for what the controller sends over the wire.
using JALRAVIO.AOIStagePart;
using JALRAVIO.Core;
using JALRAVIO.Entity;
using JALRAVIO.Parts;
using log4net;
using System.Collections.Generic;

namespace JALRAVIO.Cpp
{
    public class CommControl
    {
        private static readonly ILog Logger = TextLogHelper.Create(new TextLogWriterSetting("cpp", "cpp", "cpp.log"));
        private readonly List<string> signals = new List<string>();

        /// <summary>
        /// A trigger; the cell is null when the controller sends no cell data.
        /// </summary>
        public DoHandler TrgEvent;

        /// <summary>
        /// Cell information, key=value pairs joined by commas.
        /// </summary>
        public NewMessageHandle NewCellInfo;

        public string[] Signals
        {
            get
            {
                lock (signals)
                {
                    return signals.ToArray();
                }
            }
        }

        private void Send(string signal)
        {
            lock (signals)
            {
                signals.Add(signal);
            }
            Logger.Info(signal);
        }

        public void SetState(byte state)
        {
            Send("State:" + state);
        }

        public void Err()
        {
            Send("Err");
        }

        public void Alarm()
        {
            Send("Alarm");
        }

        public void Star()
        {
            Send("Star");
        }

        public void Stop()
        {
            Send("Stop");
        }

        public void TOK()
        {
            Send("TOK");
        }

        /// <summary>
        /// The cell's result: ID, quality signal, colour signal.
        /// </summary>
        public void Data(Cell cell)
        {
            Send(string.Format("Data:{0},{1},{2}", cell.ID, cell.QualitySignel, cell.ColorSignel));
        }

        public Status CheckStatus()
        {
            return Status.空闲中;
        }

        public void Trigger(Cell cell = null)
        {
            TrgEvent?.Invoke(cell);
        }

        public void ReceiveCellInfo(string info)
        {
            NewCellInfo?.Invoke(info);
        }
    }
}
