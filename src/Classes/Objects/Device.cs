using System;

namespace NewLandPriceChecker.Classes.Objects
{
    /// <summary>
    /// Holds a device name and address as given; the constructors do no checking.
    /// </summary>
    public class Device
    {
        public String Name { get; set; }
        public String IP { get; set; }

        public Device()
        {

        }

        public Device(String name, String ip)
        {
            this.Name = name;
            this.IP = ip;
        }
    }
}
