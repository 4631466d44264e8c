using System;

namespace NewLandPriceChecker.Classes.Objects
{
    /// <summary>
    /// Holds a device name, address and OS as given; the constructors do no checking beyond turning
    /// the saved OS text back into a Core.DeviceOS.
    /// </summary>
    public class Device
    {
        public String Name { get; set; }
        public String IP { get; set; }
        // A device entered without an OS is a Linux terminal, as is a saved line that names none.
        public Core.DeviceOS OS { get; set; } = Core.DeviceOS.Linux;

        public Device()
        {

        }

        public Device(String name, String ip)
        {
            this.Name = name;
            this.IP = ip;
        }

        public Device(String name, String ip, String os) : this(name, ip)
        {
            this.OS = (Core.DeviceOS)Enum.Parse(typeof(Core.DeviceOS), os);
        }
    }
}
