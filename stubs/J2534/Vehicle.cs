// Stand-in for the vehicle behind the J2534 interface. It has a high-speed and a low-speed CAN
// bus, the module 0x726 (answering as 0x72E) on the high-speed bus, the DIM 0x720 (answering as
// 0x728) on the bus its file names, and a clock set by raw frames 0x325 on the low-speed bus.
// Its file holds "key = value" lines: dim_bus (high, low or none), vin, mileage and
// service_distance (km), engine_hours, battery_mv, id_block_35 and id_block_e5 (the ID block's
// bytes at 0x35 and 0xE5), and protocols, those that the interface offers (all when missing). A
// module whose value is missing does not answer that request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SAE.J2534
{
    internal class Vehicle
    {
        // a vehicle keeps its state while the program runs
        private static readonly Dictionary<string, Vehicle> opened = new Dictionary<string, Vehicle>();

        private readonly Dictionary<string, string> settings;
        private readonly List<Channel> channels = new List<Channel>();
        private int? serviceDistance;
        private bool extendedSession;
        private bool serviceResetRun;
        private int lastRawCanId;

        // whether an interface's device is open on this vehicle
        internal bool DeviceOpen { get; set; }

        private Vehicle(Dictionary<string, string> settings)
        {
            this.settings = settings;
            serviceDistance = Number("service_distance");
        }

        internal static Vehicle Open(string filename)
        {
            string path = Path.GetFullPath(filename);
            lock(opened)
            {
                Vehicle vehicle;
                if(!opened.TryGetValue(path, out vehicle))
                {
                    vehicle = new Vehicle(ReadSettings(path).ToDictionary(entry => entry.Key, entry => entry.Value));
                    opened.Add(path, vehicle);
                }
                return vehicle;
            }
        }

        /// <summary>
        /// Reads the "key = value" lines of a file in their order; lines starting with # and lines
        /// without = are left out.
        /// </summary>
        internal static List<KeyValuePair<string, string>> ReadSettings(string filename)
        {
            var entries = new List<KeyValuePair<string, string>>();
            foreach(string line in File.ReadAllLines(filename))
            {
                int separator = line.IndexOf('=');
                if(separator < 0 || line.TrimStart().StartsWith("#"))
                    continue;
                entries.Add(new KeyValuePair<string, string>(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
            }
            return entries;
        }

        private string Text(string key)
        {
            string value;
            return settings.TryGetValue(key, out value) ? value : null;
        }

        private int? Number(string key)
        {
            string value = Text(key);
            return value == null ? (int?)null : Int32.Parse(value);
        }

        internal int BatteryMillivolts
        {
            get { return Number("battery_mv") ?? 0; }
        }

        internal bool Offers(Protocol protocol)
        {
            string offered = Text("protocols");
            return offered == null || offered.Split(',').Select(name => name.Trim()).Contains(protocol.ToString());
        }

        private Baud? DimBus
        {
            get
            {
                switch(Text("dim_bus"))
                {
                    case "high": return Baud.CAN;
                    case "low": return Baud.CAN_125000;
                    default: return null;
                }
            }
        }

        // The callers below hold the vehicle's lock.

        internal void Attach(Channel channel)
        {
            channels.Add(channel);
        }

        internal void Detach(Channel channel)
        {
            channels.Remove(channel);
        }

        /// <summary>
        /// Puts a message on the bus of the channel that sends it. A module answers a request to its
        /// ID on its bus, and the answer reaches every channel on that bus whose filters let it in.
        /// </summary>
        internal void Transmit(Channel sender, byte[] data)
        {
            int id = (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
            byte[] request = data.Skip(4).ToArray();
            if(sender.IsRawCan)
            {
                if(sender.Bus == Baud.CAN_125000)
                    ReceiveRawCan(id, request);
                return;
            }

            byte[] reply = null;
            int replyId = 0;
            if(id == 0x726 && sender.Bus == Baud.CAN)
            {
                reply = AnswerCentralModule(request);
                replyId = 0x72E;
            }
            else if(id == 0x720 && sender.Bus == DimBus)
            {
                reply = AnswerDim(request);
                replyId = 0x728;
            }
            if(reply == null)
                return;

            byte[] answer = new byte[] { 0, 0, (byte)(replyId >> 8), (byte)replyId }.Concat(reply).ToArray();
            foreach(var channel in channels.Where(channel => channel.Bus == sender.Bus))
                channel.Receive(answer);
            Monitor.PulseAll(this);
        }

        private static bool Is(byte[] request, params byte[] start)
        {
            return request.Length >= start.Length && request.Take(start.Length).SequenceEqual(start);
        }

        private byte[] AnswerCentralModule(byte[] request)
        {
            if(Is(request, 0x10, 0x01))
                return new byte[] { 0x50, 0x01 };
            string vin = Text("vin");
            if(Is(request, 0x22, 0xF1, 0x90) && vin != null)
                return new byte[] { 0x62, 0xF1, 0x90 }.Concat(Encoding.ASCII.GetBytes(vin)).ToArray();
            int? code = Number("id_block_35"), overridingCode = Number("id_block_e5");
            if(Is(request, 0x22, 0xF1, 0x06) && (code != null || overridingCode != null))
            {
                byte[] block = new byte[254];
                block[0x35] = (byte)(code ?? 0);
                block[0xE5] = (byte)(overridingCode ?? 0);
                return new byte[] { 0x62, 0xF1, 0x06 }.Concat(block).ToArray();
            }
            return null;
        }

        private byte[] AnswerDim(byte[] request)
        {
            if(Is(request, 0x10, 0x01) || Is(request, 0x10, 0x03))
            {
                extendedSession = request[1] == 0x03;
                return new byte[] { 0x50, request[1] };
            }
            if(Is(request, 0x22, 0xD1, 0x00))
                return new byte[] { 0x62, 0xD1, 0x00 };
            int? mileage = Number("mileage");
            if(Is(request, 0x22, 0xDD, 0x01) && mileage != null)
                return new byte[] { 0x62, 0xDD, 0x01, (byte)(mileage >> 16), (byte)(mileage >> 8), (byte)mileage };
            int? engineHours = Number("engine_hours");
            if(Is(request, 0x22, 0x63, 0x0E) && serviceDistance != null)
            {
                var reply = new List<byte>() { 0x62, 0x63, 0x0E, (byte)(serviceDistance >> 8), (byte)serviceDistance };
                if(engineHours != null)
                    reply.AddRange(new byte[] { 0, 0, (byte)(engineHours >> 8), (byte)engineHours });
                return reply.ToArray();
            }
            // a routine starts in the extended session only
            if(Is(request, 0x31, 0x01) && !extendedSession)
                return new byte[] { 0x7F, 0x31, 0x7F };
            if(Is(request, 0x31, 0x01, 0xF0, 0x01))
            {
                serviceDistance = 0;
                serviceResetRun = true;
                Console.WriteLine("vehicle: service reminder reset");
                return new byte[] { 0x71, 0x01, 0xF0, 0x01 };
            }
            if(Is(request, 0x31, 0x03, 0xF0, 0x01))
                return serviceResetRun ? new byte[] { 0x71, 0x03, 0xF0, 0x01 } : new byte[] { 0x7F, 0x31, 0x24 };
            if(Is(request, 0x31, 0x01, 0x02, 0x02))
            {
                Console.WriteLine("vehicle: DIM test started");
                return new byte[] { 0x71, 0x01, 0x02, 0x02 };
            }
            return null;
        }

        /// <summary>
        /// Frames 0x325 carry minute, hour, day, month and year - 2000 in data bytes 3 to 7. Each is
        /// sent several times, so a clock set is the first of a row of them.
        /// </summary>
        private void ReceiveRawCan(int id, byte[] data)
        {
            if(id == 0x325 && data.Length >= 8 && lastRawCanId != 0x325)
            {
                var clock = new DateTime(2000 + data[7], data[6], data[5], data[4], data[3], 0);
                Console.WriteLine("vehicle: clock set to " + clock.ToString("yyyy-MM-dd HH:mm"));
            }
            lastRawCanId = id;
        }
    }
}
