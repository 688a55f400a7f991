// Stand-in for the J2534 pass-thru library: a channel of the interface on one of the vehicle's
// buses, with its filters, receive queue and periodic messages. A message is the 4-byte CAN ID
// and then the payload; an ISO 15765 message is the whole payload, however many frames it takes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SAE.J2534
{
    public class Message
    {
        public byte[] Data { get; private set; }

        // The transmit flags only shape the frames on the wire, which this stand-in does not model.
        public Message(byte[] data, TxFlag txFlags)
        {
            Data = data;
        }
    }

    public class PeriodicMessage
    {
        internal int Interval { get; private set; }
        internal byte[] Data { get; private set; }

        public PeriodicMessage(int interval, byte[] data, TxFlag txFlags)
        {
            Interval = interval;
            Data = data;
        }
    }

    public class MessageFilter
    {
        public Filter FilterType { get; set; }
        public byte[] Mask { get; set; }
        public byte[] Pattern { get; set; }
        public byte[] FlowControl { get; set; }
        public TxFlag TxFlags { get; set; }
    }

    public class GetMessageResults
    {
        public ErrorCode Result { get; private set; }
        public List<Message> Messages { get; private set; }

        internal GetMessageResults(ErrorCode result, List<Message> messages)
        {
            Result = result;
            Messages = messages;
        }
    }

    /// <summary>
    /// Every call locks the vehicle, so that two threads can use the channels of one vehicle.
    /// </summary>
    public class Channel : IDisposable
    {
        private readonly Vehicle vehicle;
        private readonly Protocol protocol;
        private readonly Dictionary<int, MessageFilter> filters = new Dictionary<int, MessageFilter>();
        private readonly Queue<Message> received = new Queue<Message>();
        private readonly Dictionary<int, Timer> periodicMessages = new Dictionary<int, Timer>();
        private int lastId;
        private int pins;
        private bool disposed;

        // a channel at 500 kbit/s is on the high-speed bus, one at 125 kbit/s on the low-speed bus
        internal Baud Bus { get; private set; }

        public TxFlag DefaultTxFlag { get; set; }
        public int DefaultRxTimeout { get; set; }

        internal Channel(Vehicle vehicle, Protocol protocol, Baud baud)
        {
            this.vehicle = vehicle;
            this.protocol = protocol;
            Bus = baud;
            DefaultRxTimeout = 100;
            lock(vehicle)
                vehicle.Attach(this);
        }

        internal bool IsRawCan
        {
            get { return protocol == Protocol.CAN || protocol == Protocol.CAN_PS; }
        }

        // a pin-switched protocol reaches a bus only once its pins are set
        private bool OnBus
        {
            get { return !(protocol == Protocol.CAN_PS || protocol == Protocol.ISO15765_PS) || pins != 0; }
        }

        private void CheckOpen()
        {
            if(disposed)
                throw new ObjectDisposedException(nameof(Channel));
        }

        public int StartMsgFilter(MessageFilter filter)
        {
            lock(vehicle)
            {
                CheckOpen();
                filters.Add(++lastId, filter);
                return lastId;
            }
        }

        public void StopAllMsgFilters()
        {
            lock(vehicle)
            {
                CheckOpen();
                filters.Clear();
            }
        }

        public void SetConfig(Parameter parameter, int value)
        {
            lock(vehicle)
            {
                CheckOpen();
                if(parameter == Parameter.J1962_PINS)
                    pins = value;
            }
        }

        public void ClearRxBuffer()
        {
            lock(vehicle)
            {
                CheckOpen();
                received.Clear();
            }
        }

        // Messages leave at once, so the transmit buffer is always empty.
        public void ClearTxBuffer()
        {
            lock(vehicle)
                CheckOpen();
        }

        public void SendMessage(byte[] data)
        {
            SendMessage(new Message(data, DefaultTxFlag));
        }

        public void SendMessage(Message message)
        {
            lock(vehicle)
            {
                CheckOpen();
                if(OnBus)
                    vehicle.Transmit(this, message.Data);
            }
        }

        /// <summary>
        /// Waits up to DefaultRxTimeout ms for a message.
        /// </summary>
        public GetMessageResults GetMessage()
        {
            lock(vehicle)
            {
                CheckOpen();
                DateTime deadline = DateTime.Now.AddMilliseconds(DefaultRxTimeout);
                while(received.Count == 0)
                {
                    TimeSpan left = deadline - DateTime.Now;
                    if(left <= TimeSpan.Zero)
                        return new GetMessageResults(ErrorCode.ERR_BUFFER_EMPTY, new List<Message>());
                    Monitor.Wait(vehicle, left);
                    CheckOpen();
                }
                return new GetMessageResults(ErrorCode.NONE, new List<Message>() { received.Dequeue() });
            }
        }

        /// <summary>
        /// A message on this channel's bus passes a started flow-control filter whose pattern
        /// matches the message's ID under the filter's mask.
        /// </summary>
        internal void Receive(byte[] data)
        {
            if(!OnBus)
                return;
            foreach(var filter in filters.Values)
            {
                if(filter.FilterType == Filter.FLOW_CONTROL_FILTER
                    && filter.Mask.Select((mask, i) => (data[i] & mask) == (filter.Pattern[i] & mask)).All(match => match))
                {
                    received.Enqueue(new Message(data, TxFlag.NONE));
                    return;
                }
            }
        }

        public int StartPeriodicMessage(PeriodicMessage message)
        {
            lock(vehicle)
            {
                CheckOpen();
                int id = ++lastId;
                periodicMessages.Add(id, new Timer(_ =>
                {
                    lock(vehicle)
                        if(!disposed && OnBus)
                            vehicle.Transmit(this, message.Data);
                }, null, 0, message.Interval));
                return id;
            }
        }

        public void StopPeriodicMsg(int id)
        {
            lock(vehicle)
            {
                CheckOpen();
                Timer timer;
                if(!periodicMessages.TryGetValue(id, out timer))
                    throw new InvalidOperationException(ErrorCode.ERR_INVALID_MSG_ID.ToString());
                timer.Dispose();
                periodicMessages.Remove(id);
            }
        }

        /// <summary>
        /// The battery voltage on the diagnostic connector, in millivolts.
        /// </summary>
        public int MeasureBatteryVoltage()
        {
            lock(vehicle)
            {
                CheckOpen();
                return vehicle.BatteryMillivolts;
            }
        }

        public void Dispose()
        {
            lock(vehicle)
            {
                if(disposed)
                    return;
                disposed = true;
                foreach(var timer in periodicMessages.Values)
                    timer.Dispose();
                periodicMessages.Clear();
                vehicle.Detach(this);
                Monitor.PulseAll(vehicle);
            }
        }
    }
}
