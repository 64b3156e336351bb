// A stand-in for the SolnoLor dongle, which these machines lack: a HidSharp device list of
// stand-in dongles, to be set as HIDDeviceManager.Devices.
using System.Collections.Generic;
using HidSharp;

namespace Solnolor.Net.Stubs
{
    public class StandInDeviceList : DeviceList
    {
        readonly StandInDongle[] Dongles;

        public StandInDeviceList(params StandInDongle[] dongles)
        {
            Dongles = dongles;
        }

        public override IEnumerable<Device> GetAllDevices()
        {
            return Dongles;
        }

        public override bool AreDriversBeingInstalled
        {
            get { return false; }
        }
    }
}
