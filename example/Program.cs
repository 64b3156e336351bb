// The library's example: finds a dongle, logs on, writes the text given on the command line into
// its memory and reads it back, encrypts and decrypts one 8-byte block, logs off. These machines
// have no dongle, so a stand-in (stubs/) is plugged in first.
using System;
using System.Text;
using Solnolor.Net.HID;
using Solnolor.Net.Protocol;
using Solnolor.Net.Stubs;

namespace Solnolor.Net.Example
{
    class Program
    {
        static int Main(string[] args)
        {
            SolnolorProtocol protocol = new SolnolorProtocol();
            long[] handles;
            long[] hids;
            long count = 0;
            byte[] text = Encoding.UTF8.GetBytes(args.Length > 0 ? string.Join(" ", args) : "Hello, SolnoLor");
            byte[] readBack = new byte[text.Length];
            byte[] block = Encoding.ASCII.GetBytes("SolnoLor");

            // plug the stand-in dongle in, as the device would be plugged in
            HIDDeviceManager.Devices = new StandInDeviceList(new StandInDongle(0x20261210, 0x1234, 0x5678, 0x9ABC, 0xDEF0));

            if (!Check("Find", protocol.SolnoLor_Find(out handles, out hids, ref count)))
            {
                return 1;
            }
            long handle = handles[0];
            Console.WriteLine("{0} dongle(s), hardware ID 0x{1:X8}", count, hids[0]);

            bool ok = Check("User_Logon", protocol.SolnoLor_User_Logon(handle, 0x1234, 0x5678))
                && Check("Write_Memory", protocol.SolnoLor_Write_Memory(handle, 0, text.Length, text))
                && Check("Read_Memory", protocol.SolnoLor_Read_Memory(handle, 0, readBack.Length, readBack));
            if (ok)
            {
                Console.WriteLine("read back: {0}", Encoding.UTF8.GetString(readBack));
                ok = Check("Generate_Key", protocol.SolnoLor_Generate_Key(handle, 1))
                    && Check("Encrypt", protocol.SolnoLor_Encrypt(handle, block.Length, 1, block));
            }
            if (ok)
            {
                Console.WriteLine("ciphertext: {0}", BitConverter.ToString(block));
                ok = Check("Decrypt", protocol.SolnoLor_Decrypt(handle, block.Length, 1, block));
            }
            if (ok)
            {
                Console.WriteLine("decrypted: {0}", Encoding.ASCII.GetString(block));
            }
            ok &= Check("Logoff", protocol.SolnoLor_Logoff(ref handle));
            return ok ? 0 : 1;
        }

        // prints a call's status; true when it is 0
        static bool Check(string call, long status)
        {
            Console.WriteLine("{0}: 0x{1:X}", call, status);
            return 0 == status;
        }
    }
}
