// Stand-in for the J2534 pass-thru library: the registry of interfaces, the interface and its
// device. The registry is the file that the environment variable J2534_DEVICES names, one
// "name = vehicle file" line an interface; each interface reaches the vehicle of its file. An
// interface's device opens once until it is closed, and offers the protocols its file names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SAE.J2534
{
    public class APIInfo
    {
        public string Name { get; internal set; }
        public string Filename { get; internal set; }
    }

    public static class APIFactory
    {
        private static readonly List<API> loaded = new List<API>();

        public static IEnumerable<APIInfo> GetAPIinfo()
        {
            string registry = Environment.GetEnvironmentVariable("J2534_DEVICES");
            if(String.IsNullOrEmpty(registry))
                return new List<APIInfo>();
            // a relative vehicle file counts from the registry's folder
            string folder = Path.GetDirectoryName(Path.GetFullPath(registry));
            return Vehicle.ReadSettings(registry)
                .Select(entry => new APIInfo() { Name = entry.Key, Filename = Path.Combine(folder, entry.Value) })
                .ToList();
        }

        public static API GetAPI(string filename)
        {
            lock(loaded)
            {
                var api = new API(Vehicle.Open(filename));
                loaded.Add(api);
                return api;
            }
        }

        /// <summary>
        /// Releases every API that was handed out, with their devices and channels.
        /// </summary>
        public static void StaticDispose()
        {
            lock(loaded)
            {
                foreach(var api in loaded)
                    api.Dispose();
                loaded.Clear();
            }
        }
    }

    public class API : IDisposable
    {
        private readonly Vehicle vehicle;
        private readonly List<Device> devices = new List<Device>();

        internal API(Vehicle vehicle)
        {
            this.vehicle = vehicle;
        }

        public Device GetDevice()
        {
            lock(devices)
            {
                var device = new Device(vehicle);
                devices.Add(device);
                return device;
            }
        }

        public void Dispose()
        {
            lock(devices)
            {
                foreach(var device in devices)
                    device.Dispose();
                devices.Clear();
            }
        }
    }

    public class Device : IDisposable
    {
        private readonly Vehicle vehicle;
        private readonly List<Channel> channels = new List<Channel>();
        private bool disposed;

        internal Device(Vehicle vehicle)
        {
            lock(vehicle)
            {
                if(vehicle.DeviceOpen)
                    throw new InvalidOperationException(ErrorCode.ERR_DEVICE_IN_USE.ToString());
                vehicle.DeviceOpen = true;
            }
            this.vehicle = vehicle;
        }

        public Channel GetChannel(Protocol protocol, Baud baud, ConnectFlag flags)
        {
            lock(channels)
            {
                if(disposed)
                    throw new ObjectDisposedException(nameof(Device));
                if(!vehicle.Offers(protocol))
                    throw new InvalidOperationException(ErrorCode.ERR_INVALID_PROTOCOL_ID.ToString());
                var channel = new Channel(vehicle, protocol, baud);
                channels.Add(channel);
                return channel;
            }
        }

        public void Dispose()
        {
            lock(channels)
            {
                if(!disposed)
                    lock(vehicle)
                        vehicle.DeviceOpen = false;
                disposed = true;
                foreach(var channel in channels)
                    channel.Dispose();
                channels.Clear();
            }
        }
    }
}
