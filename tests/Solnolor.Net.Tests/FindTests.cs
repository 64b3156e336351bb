using HidSharp;
using Solnolor.Net.HID;
using Solnolor.Net.Protocol;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solnolor.Net.Tests
{
    public class FindTests
    {
        // an empty device list: no dongle plugged in
        class EmptyDeviceList : DeviceList
        {
            public override System.Collections.Generic.IEnumerable<Device> GetAllDevices()
            {
                return new Device[0];
            }

            public override bool AreDriversBeingInstalled
            {
                get { return false; }
            }
        }

        [Fact]
        public void FindWithNoDonglePluggedIn()
        {
            long[] handles;
            long[] hids;
            long count = 0;
            HIDDeviceManager.Devices = new EmptyDeviceList();

            Assert.Equal(0xC8, new SolnolorProtocol().SolnoLor_Find(out handles, out hids, ref count));
            Assert.Equal(0, count);
        }
    }
}
