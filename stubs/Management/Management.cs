// Stand-in for System.Management (WMI), which Mono leaves unimplemented. Only the one query the program makes is
// served: ManagementClass("Win32_NetworkAdapterConfiguration").GetInstances(), over this machine's real network
// adapters, with IPEnabled and MacAddress as WMI gives them ("00:1A:2B:3C:4D:5E"). Compiled into the program's
// assembly, where it takes the place of the framework's types (warning CS0436 is expected).
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;
        internal ManagementObject(Dictionary<string, object> properties) { this.properties = properties; }
        public object this[string name] { get { object v; return properties.TryGetValue(name, out v) ? v : null; } }
        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public void Dispose() { }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string path;
        public ManagementClass(string path) { this.path = path; }

        public ManagementObjectCollection GetInstances()
        {
            if (path != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException("WMI class " + path);
            List<ManagementObject> list = new List<ManagementObject>();
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (n.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                byte[] mac = n.GetPhysicalAddress().GetAddressBytes();
                Dictionary<string, object> p = new Dictionary<string, object>();
                p["Description"] = n.Description;
                p["IPEnabled"] = n.OperationalStatus == OperationalStatus.Up && n.GetIPProperties().UnicastAddresses.Count > 0;
                p["MacAddress"] = mac.Length == 0 ? null : BitConverter.ToString(mac).Replace('-', ':');
                list.Add(new ManagementObject(p));
            }
            return new ManagementObjectCollection(list);
        }
        public void Dispose() { }
    }
}
