using Solnolor.Net.HID;
using Solnolor.Net.Protocol;
using Solnolor.Net.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solnolor.Net.Tests
{
    public class FindTests
    {
        [Fact]
        public void FindWithNoDonglePluggedIn()
        {
            long[] handles;
            long[] hids;
            long count = 0;
            HIDDeviceManager.Devices = new StandInDeviceList();

            Assert.Equal(0xC8, new SolnolorProtocol().SolnoLor_Find(out handles, out hids, ref count));
            Assert.Equal(0, count);
        }
    }
}
