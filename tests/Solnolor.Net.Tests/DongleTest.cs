using System;
using Solnolor.Net.Definition;
using Solnolor.Net.HID;
using Solnolor.Net.Protocol;
using Solnolor.Net.Stubs;

namespace Solnolor.Net.Tests
{
    /*
     * Two stand-in dongles plugged in and found, the user logged on to the first:
     * A, hardware ID 0x1A2B3C4D, passwords 1..4, with a clock;
     * B, hardware ID 0x00C0FFEE, passwords 5..8, without one.
     */
    public abstract class DongleTest : IDisposable
    {
        protected SolnolorProtocol Protocol = new SolnolorProtocol();
        protected long[] Handles;
        protected long[] HIDs;
        protected long Count = 0;
        protected long A;
        protected long B;

        protected DongleTest()
        {
            KeyDefinition.FLAG_LOCK = 0;
            HIDDeviceManager.Devices = new StandInDeviceList(
                new StandInDongle(0x1A2B3C4D, 1, 2, 3, 4),
                new StandInDongle(0x00C0FFEE, 5, 6, 7, 8, false));
            Protocol.SolnoLor_Find(out Handles, out HIDs, ref Count);
            A = Handles[0];
            B = Handles[1];
            Protocol.SolnoLor_User_Logon(A, 1, 2);
        }

        public void Dispose()
        {
            KeyDefinition.FLAG_LOCK = 0;
            Protocol.SolnoLor_Logoff(ref A);
            Protocol.SolnoLor_Logoff(ref B);
        }
    }
}
