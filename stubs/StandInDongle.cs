// A stand-in for the SolnoLor dongle, which these machines lack: a HidSharp HID device (vendor
// 0x0403, product 0xC580) that answers each command from the request and its state in memory.
using System;
using System.Security.Cryptography;
using HidSharp;
using Solnolor.Net.Definition;

namespace Solnolor.Net.Stubs
{
    public class StandInDongle : HidDevice
    {
        // answer status
        const byte OK = 0x5A;
        const byte WRONG_PASSWORD = 0x61;
        const byte NOT_LOGGED_ON = 0x62;
        const byte BAD_PARAMETER = 0x63;
        const byte REFUSED = 0x64;
        const byte UNSUPPORTED = 0x6E;

        // report length, the report ID included
        const int REPORT_LENGTH = 65;

        readonly uint HardwareID;
        readonly ushort[] Passwords;
        readonly bool HasClock;
        bool LoggedOn;
        uint UserID;
        readonly byte[] Banks = new byte[256 * 512];          // 256 banks of 512 bytes
        readonly ushort[] Modules = new ushort[64];
        readonly bool[] Decreasable = new bool[64];
        readonly ushort[] Instructions = new ushort[128];
        readonly byte[][] Keys = { new byte[16], new byte[16], new byte[16] };
        readonly ushort[] SeedResults = new ushort[4];
        TimeSpan ClockOffset = TimeSpan.Zero;
        readonly Random RandomSource = new Random();

        /*
         * make a dongle
         * On entry:
         *	hardwareID:    hardware ID
         *	password1..4:  passwords; a user logs on with the first two
         *	hasClock:      whether the dongle has a clock
         */
        public StandInDongle(
            uint hardwareID,
            ushort password1,
            ushort password2,
            ushort password3,
            ushort password4,
            bool hasClock = true
        )
        {
            HardwareID = hardwareID;
            Passwords = new ushort[] { password1, password2, password3, password4 };
            HasClock = hasClock;
        }

        public override int VendorID
        {
            get { return 0x0403; }
        }

        public override int ProductID
        {
            get { return 0xC580; }
        }

        public override int ReleaseNumberBcd
        {
            get { return 0x0100; }
        }

        public override string DevicePath
        {
            get { return "stand-in:" + HardwareID.ToString("X8"); }
        }

        public override string GetFileSystemName()
        {
            return DevicePath;
        }

        public override int GetMaxInputReportLength()
        {
            return REPORT_LENGTH;
        }

        public override int GetMaxOutputReportLength()
        {
            return REPORT_LENGTH;
        }

        public override int GetMaxFeatureReportLength()
        {
            return 0;
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new StandInStream(this);
        }

        /*
         * answer one output report
         * On entry:
         *	request:       [0] report ID, [1] command, [2..26] the data P0..P24
         * On exit:
         *	return:        input report: [0] report ID, [1..24] the answer R0..R23, R0 the status
         */
        internal byte[] Answer(byte[] request)
        {
            byte[] p = new byte[25];
            byte[] r = new byte[24];
            byte[] report = new byte[REPORT_LENGTH];

            Array.Copy(request, 2, p, 0, 25);
            r[0] = Execute((enmAppCommand)request[1], p, r);
            Array.Copy(r, 0, report, 1, 24);
            return report;
        }

        /*
         * carry out one command
         * On entry:
         *	command:       the command
         *	p:             its data P0..P24
         * On exit:
         *	r:             the answer's data from R5
         *	return:        the status
         */
        byte Execute(
            enmAppCommand command,
            byte[] p,
            byte[] r
        )
        {
            int address = p[1] << 8 | p[2];
            int module = p[0];

            switch (command)
            {
                case enmAppCommand.Dongle_GETHID:
                    if (p[0] != 0x40 || p[1] != 0x4A || p[2] != 0x4B)
                    {
                        return BAD_PARAMETER;
                    }
                    SetLE(r, 5, HardwareID);
                    return OK;

                case enmAppCommand.Dongle_CHECKPASSWORD:
                    // a user logon leaves passwords 3 and 4 zero
                    LoggedOn = GetLE(p, 3) == (uint)(Passwords[1] << 16 | Passwords[0])
                        && (GetLE(p, 7) == 0 || GetLE(p, 7) == (uint)(Passwords[3] << 16 | Passwords[2]));
                    return LoggedOn ? OK : WRONG_PASSWORD;
            }

            if (!LoggedOn)
            {
                return NOT_LOGGED_ON;
            }

            switch (command)
            {
                case enmAppCommand.Dongle_PushPopUser:
                    return p[0] == p[1] && p[1] == p[2] ? OK : BAD_PARAMETER;

                case enmAppCommand.Dongle_SETUSERPSRD:
                    if (p[0] != 0x44 || p[1] != 0x8A || p[2] != 0x6B)
                    {
                        return BAD_PARAMETER;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        Passwords[i] = (ushort)(p[4 + 2 * i] << 8 | p[3 + 2 * i]);
                    }
                    return OK;

                case enmAppCommand.Dongle_WRITE_USERID:
                    UserID = GetLE(p, 3);
                    return OK;

                case enmAppCommand.Dongle_READ_USERID:
                    SetLE(r, 5, UserID);
                    return OK;

                case enmAppCommand.Dongle_WRITEDATA:
                case enmAppCommand.Dongle_READDATA:
                    if (address > 512 - 16)
                    {
                        return BAD_PARAMETER;
                    }
                    if (command == enmAppCommand.Dongle_WRITEDATA)
                    {
                        Array.Copy(p, 3, Banks, p[0] * 512 + address, 16);
                    }
                    else
                    {
                        Array.Copy(Banks, p[0] * 512 + address, r, 5, 16);
                    }
                    return OK;

                case enmAppCommand.Dongle_READRANDOM:
                    byte[] random = new byte[8];
                    RandomSource.NextBytes(random);
                    Array.Copy(random, 0, r, 5, 8);
                    return OK;

                case enmAppCommand.Dongle_SEEDCODE:
                    // four 16-bit results from the seed and the hardware ID
                    byte[] seed = new byte[8];
                    Array.Copy(p, 3, seed, 0, 4);
                    SetLE(seed, 4, HardwareID);
                    using (MD5 md5 = MD5.Create())
                    {
                        Array.Copy(md5.ComputeHash(seed), 0, r, 5, 8);
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        SeedResults[i] = (ushort)(r[5 + 2 * i] << 8 | r[6 + 2 * i]);
                    }
                    return OK;

                case enmAppCommand.Dongle_WRITEMODULE:
                    if (module >= Modules.Length)
                    {
                        return BAD_PARAMETER;
                    }
                    Modules[module] = (ushort)(p[3] << 8 | p[4]);
                    Decreasable[module] = p[1] != 0;
                    return OK;

                case enmAppCommand.Dongle_READMODULE:
                    module = p[0] / 2;
                    if (module >= Modules.Length)
                    {
                        return BAD_PARAMETER;
                    }
                    r[5] = (byte)(Modules[module] >> 8);
                    r[6] = (byte)Modules[module];
                    return OK;

                case enmAppCommand.Dongle_CHECKMOD:
                    // R5..12: value not 0, R13..20: may be decreased, a bit a module
                    for (int m = 0; m < Modules.Length; m++)
                    {
                        r[5 + m / 8] |= (byte)((Modules[m] != 0 ? 1 : 0) << (m % 8));
                        r[13 + m / 8] |= (byte)((Decreasable[m] ? 1 : 0) << (m % 8));
                    }
                    return OK;

                case enmAppCommand.Dongle_DECREASE:
                    if (module >= Modules.Length)
                    {
                        return BAD_PARAMETER;
                    }
                    if (Modules[module] == 0 || !Decreasable[module])
                    {
                        return REFUSED;
                    }
                    Modules[module]--;
                    return OK;

                case enmAppCommand.Dongle_WRITEARITH:
                    if (p[0] >= Instructions.Length)
                    {
                        return BAD_PARAMETER;
                    }
                    Instructions[p[0]] = (ushort)(p[3] << 8 | p[4]);
                    return OK;

                case enmAppCommand.Dongle_COMPUTE:
                    return Compute(p, r);

                case enmAppCommand.Dongle_AGENTBURN:
                    if (p[0] < 1 || p[0] > 3 || p[1] != 0x2B || p[2] != 0x3D)
                    {
                        return BAD_PARAMETER;
                    }
                    Array.Copy(p, 3, Keys[p[0] - 1], 0, 16);
                    return OK;

                case enmAppCommand.EPS_TEA_ENDE:
                    if (p[0] < 1 || p[0] > 2 || p[1] < 1 || p[1] > 3)
                    {
                        return BAD_PARAMETER;
                    }
                    Tea(p[0] == 1, Keys[p[1] - 1], p, r);
                    return OK;

                case enmAppCommand.Dongle_SetTime:
                    if (!HasClock)
                    {
                        return UNSUPPORTED;
                    }
                    try
                    {
                        ClockOffset = new DateTime(2000 + p[3], p[4], p[5], p[7], p[8], p[9]) - DateTime.Now;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return BAD_PARAMETER;
                    }
                    return OK;

                case enmAppCommand.Dongle_GetTime:
                    if (!HasClock)
                    {
                        return UNSUPPORTED;
                    }
                    DateTime now = DateTime.Now + ClockOffset;
                    r[5] = (byte)(now.Year - 2000);
                    r[6] = (byte)now.Month;
                    r[7] = (byte)now.Day;
                    r[9] = (byte)now.Hour;
                    r[10] = (byte)now.Minute;
                    r[11] = (byte)now.Second;
                    return OK;
            }
            return UNSUPPORTED;
        }

        /*
         * run the instructions from a start address to the one flagged last
         * On entry:
         *	p:             P0 type 1..3, P2 start address, P3..10 registers A..D, high byte first
         * On exit:
         *	r:             R5..12 registers A..D, high byte first
         *	return:        the status
         */
        byte Compute(byte[] p, byte[] r)
        {
            int[] registers = new int[8];

            if (p[0] < 1 || p[0] > 3)
            {
                return BAD_PARAMETER;
            }
            for (int i = 0; i < 4; i++)
            {
                registers[i] = p[3 + 2 * i] << 8 | p[4 + 2 * i];

                // type 2: E..H are the last seed's results
                if (p[0] == 2)
                {
                    registers[4 + i] = SeedResults[i];
                }
            }

            for (int address = p[2]; address < Instructions.Length; address++)
            {
                // bits 15..13 destination, 12..10 first operand, 9..7 operator,
                // then bit 6 and an immediate in 5..0, or the second operand in 5..3 and flags in 2..0
                int word = Instructions[address];
                bool immediate = (word & 0x40) != 0;
                int x = registers[(word >> 10) & 7];
                int y = immediate ? word & 0x3F : registers[(word >> 3) & 7];
                registers[word >> 13] = Operate((word >> 7) & 7, x, y) & 0xFFFF;

                if (!immediate && (word & 4) != 0)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        r[5 + 2 * i] = (byte)(registers[i] >> 8);
                        r[6 + 2 * i] = (byte)registers[i];
                    }
                    return OK;
                }
            }

            // no instruction flagged last
            return BAD_PARAMETER;
        }

        /*
         * one 16-bit operation
         * On entry:
         *	op:            index in + - < * ^ & | ?
         *	x, y:          the operands
         * On exit:
         *	return:        the result, before it is cut to 16 bits
         */
        static int Operate(int op, int x, int y)
        {
            switch (op)
            {
                case 0: return x + y;
                case 1: return x - y;
                case 2: return y < 16 ? x << y : 0;
                case 3: return x * y;
                case 4: return x ^ y;
                case 5: return x & y;
                case 6: return x | y;
                default: return x < y ? 1 : 0;
            }
        }

        /*
         * 32-round TEA on one 8-byte block
         * On entry:
         *	encrypt:       true to encrypt, false to decrypt
         *	key:           16-byte key
         *	p:             P3..10 the block
         * On exit:
         *	r:             R5..12 the block
         */
        static void Tea(
            bool encrypt,
            byte[] key,
            byte[] p,
            byte[] r
        )
        {
            uint v0 = GetLE(p, 3),
                 v1 = GetLE(p, 7),
                 k0 = GetLE(key, 0),
                 k1 = GetLE(key, 4),
                 k2 = GetLE(key, 8),
                 k3 = GetLE(key, 12);
            const uint delta = 0x9E3779B9;
            uint sum = encrypt ? 0 : unchecked(delta * 32);

            for (int i = 0; i < 32; i++)
            {
                if (encrypt)
                {
                    sum += delta;
                    v0 += ((v1 << 4) + k0) ^ (v1 + sum) ^ ((v1 >> 5) + k1);
                    v1 += ((v0 << 4) + k2) ^ (v0 + sum) ^ ((v0 >> 5) + k3);
                }
                else
                {
                    v1 -= ((v0 << 4) + k2) ^ (v0 + sum) ^ ((v0 >> 5) + k3);
                    v0 -= ((v1 << 4) + k0) ^ (v1 + sum) ^ ((v1 >> 5) + k1);
                    sum -= delta;
                }
            }
            SetLE(r, 5, v0);
            SetLE(r, 9, v1);
        }

        // four bytes, low byte first
        static uint GetLE(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24);
        }

        static void SetLE(byte[] buffer, int offset, uint value)
        {
            for (int i = 0; i < 4; i++)
            {
                buffer[offset + i] = (byte)(value >> (8 * i));
            }
        }
    }
}
