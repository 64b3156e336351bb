using System;
using System.Text;
using Solnolor.Net.Definition;
using Xunit;

namespace Solnolor.Net.Tests
{
    // one test a job, through SolnolorProtocol as a program calls it
    public class JobTests : DongleTest
    {
        [Fact]
        public void FindsTheDonglesAndTheirHardwareIDs()
        {
            Assert.Equal(2, Count);
            Assert.Equal(0x1A2B3C4D, HIDs[0]);
            Assert.Equal(0x00C0FFEE, HIDs[1]);
            Assert.NotEqual(0, A);
            Assert.NotEqual(A, B);
        }

        [Fact]
        public void LogsOnAndOff()
        {
            long soft = 0;

            Assert.Equal(0, Protocol.SolnoLor_User_Logon(B, 5, 6));
            Assert.Equal(0, Protocol.SolnoLor_Vender_Logon(B, 5, 6, 7, 8));
            Assert.Equal(0xCA, Protocol.SolnoLor_User_Logon(B, 5, 7));
            Assert.Equal(0xCA, Protocol.SolnoLor_Vender_Logon(B, 5, 6, 7, 9));

            long handle = A;
            Assert.Equal(0, Protocol.SolnoLor_Logoff(ref A));
            Assert.Equal(0, A);
            Assert.Equal(0xD4, Protocol.SolnoLor_Read_SoftID(handle, ref soft));
        }

        [Fact]
        public void KeepsTheUserID()
        {
            long soft = 0;

            Assert.Equal(0, Protocol.SolnoLor_Write_SoftID(A, 0x89ABCDEF));
            Assert.Equal(0, Protocol.SolnoLor_Read_SoftID(A, ref soft));
            Assert.Equal(0x89ABCDEF, soft);
        }

        [Fact]
        public void MemoryReadsBackAcrossBlocksAndBanks()
        {
            // 455 + 16 is in a block of bank 1, 455 + 40 + 16 in bank 2
            byte[] text = Encoding.ASCII.GetBytes("across a block and a bank edge, at 455!!");
            byte[] back = new byte[text.Length];
            byte[] part = new byte[5];

            Assert.Equal(0, Protocol.SolnoLor_Write_Memory(A, 455, text.Length, text));
            Assert.Equal(0, Protocol.SolnoLor_Read_Memory(A, 455, back.Length, back));
            Assert.Equal(text, back);
            Assert.Equal(0, Protocol.SolnoLor_Read_Memory(A, 455 + 9, part.Length, part));
            Assert.Equal("block", Encoding.ASCII.GetString(part));
        }

        [Fact]
        public void GivesRandomNumbers()
        {
            ushort r1 = 0, r2 = 0, r3 = 0, r4 = 0, s1 = 0, s2 = 0, s3 = 0, s4 = 0;

            Assert.Equal(0, Protocol.SolnoLor_Random(A, ref r1, ref r2, ref r3, ref r4));
            Assert.Equal(0, Protocol.SolnoLor_Random(A, ref s1, ref s2, ref s3, ref s4));
            Assert.NotEqual(new[] { r1, r2, r3, r4 }, new[] { s1, s2, s3, s4 });
        }

        [Fact]
        public void SameSeedSameCodes()
        {
            ushort r1 = 0, r2 = 0, r3 = 0, r4 = 0, s1 = 0, s2 = 0, s3 = 0, s4 = 0;

            Assert.Equal(0, Protocol.SolnoLor_Seed(A, 0x12345678, ref r1, ref r2, ref r3, ref r4));
            Assert.Equal(0, Protocol.SolnoLor_Seed(A, 0x12345678, ref s1, ref s2, ref s3, ref s4));
            Assert.Equal(new[] { r1, r2, r3, r4 }, new[] { s1, s2, s3, s4 });
            Assert.Equal(0, Protocol.SolnoLor_Seed(A, 0x12345679, ref s1, ref s2, ref s3, ref s4));
            Assert.NotEqual(new[] { r1, r2, r3, r4 }, new[] { s1, s2, s3, s4 });
        }

        [Fact]
        public void ModulesKeepValuesAndDecrease()
        {
            ushort value = 0;
            byte decrease = 0;

            Assert.Equal(0, Protocol.SolnoLor_Set_Module(A, 1, 7, 1));
            Assert.Equal(0, Protocol.SolnoLor_Set_Module(A, 5, 3, 1));
            Assert.Equal(0, Protocol.SolnoLor_Module_Decrase(A, 5));
            Assert.Equal(0, Protocol.SolnoLor_Get_Module(A, 5, ref value));
            Assert.Equal(2, value);
            Assert.Equal(0, Protocol.SolnoLor_Get_Module(A, 1, ref value));
            Assert.Equal(7, value);
            Assert.Equal(0, Protocol.SolnoLor_Check_Module(A, 5, ref value, ref decrease));
            Assert.Equal(1, value);
            Assert.Equal(1, decrease);

            // a module that may not be decreased
            Assert.Equal(0, Protocol.SolnoLor_Set_Module(A, 6, 3, 0));
            Assert.Equal(0, Protocol.SolnoLor_Check_Module(A, 6, ref value, ref decrease));
            Assert.Equal(0, decrease);
            Assert.Equal(0xD8, Protocol.SolnoLor_Module_Decrase(A, 6));
        }

        [Fact]
        public void CalculatesWithAStoredRule()
        {
            int a = 5, b = 7, c = 3, d = 4;

            Assert.Equal(0, Protocol.SolnoLor_Write_Arithmetic(A, 10, "A=A+B, B=B<2, C=C*D".ToCharArray()));
            Assert.Equal(0, Protocol.SolnoLor_Calculate1(A, 10, 0, ref a, ref b, ref c, ref d));
            Assert.Equal(new[] { 12, 28, 12, 4 }, new[] { a, b, c, d });
            Assert.Equal(0, Protocol.SolnoLor_Calculate3(A, 10, 0, ref a, ref b, ref c, ref d));
            Assert.Equal(new[] { 40, 112, 48, 4 }, new[] { a, b, c, d });
        }

        [Fact]
        public void CalculatesWithASeed()
        {
            ushort r1 = 0, r2 = 0, r3 = 0, r4 = 0;
            int a = 1, b = 2, c = 3, d = 4;

            Assert.Equal(0, Protocol.SolnoLor_Write_Arithmetic(A, 0, "A=A+E, B=B^F, C=C|G, D=D-H".ToCharArray()));
            Assert.Equal(0, Protocol.SolnoLor_Calculate2(A, 0, 0x5EED, ref a, ref b, ref c, ref d));
            Assert.Equal(0, Protocol.SolnoLor_Seed(A, 0x5EED, ref r1, ref r2, ref r3, ref r4));
            Assert.Equal(new[] { (r1 + 1) & 0xFFFF, r2 ^ 2, r3 | 3, (4 - r4) & 0xFFFF }, new[] { a, b, c, d });
        }

        [Fact]
        public void NewPasswordsLogOnAndOldOnesDoNot()
        {
            ushort p1 = 0, p2 = 0, p3 = 0, p4 = 0;

            Assert.Equal(0, Protocol.SolnoLor_Generate_New_Password(A, 0x0BADF00D, ref p1, ref p2, ref p3, ref p4));
            Assert.Equal(0, Protocol.SolnoLor_User_Logon(A, p1, p2));
            Assert.Equal(0, Protocol.SolnoLor_Vender_Logon(A, p1, p2, p3, p4));
            Assert.Equal(0xCA, Protocol.SolnoLor_User_Logon(A, 1, 2));
        }

        [Fact]
        public void EncryptsAndDecryptsWithAGeneratedKey()
        {
            byte[] plain = Encoding.ASCII.GetBytes("sixteen bytes!!!");
            byte[] data = (byte[])plain.Clone();
            byte[] other = (byte[])plain.Clone();

            Assert.Equal(0, Protocol.SolnoLor_Generate_Key(A, 1));
            Assert.Equal(0, Protocol.SolnoLor_Generate_Key(A, 2));
            Assert.Equal(0, Protocol.SolnoLor_Encrypt(A, data.Length, 1, data));
            Assert.Equal(0, Protocol.SolnoLor_Encrypt(A, other.Length, 2, other));
            Assert.NotEqual(plain, data);
            Assert.NotEqual(other, data);
            Assert.NotEqual(BitConverter.ToString(data, 0, 8), BitConverter.ToString(data, 8, 8));
            Assert.Equal(0, Protocol.SolnoLor_Decrypt(A, data.Length, 1, data));
            Assert.Equal(plain, data);
        }

        [Fact]
        public void KeysFromTheSameSeedsEncryptAlike()
        {
            byte[] first = Encoding.ASCII.GetBytes("one blk!");
            byte[] second = (byte[])first.Clone();
            byte[] third = (byte[])first.Clone();

            Assert.Equal(0, Protocol.SolnoLor_User_Logon(B, 5, 6));
            Assert.Equal(0, Protocol.SolnoLor_Generate_Key_Via_Seed(A, 2, 11, 22, 33, 44));
            Assert.Equal(0, Protocol.SolnoLor_Generate_Key_Via_Seed(B, 3, 11, 22, 33, 44));
            Assert.Equal(0, Protocol.SolnoLor_Generate_Key_Via_Seed(B, 1, 11, 22, 33, 45));
            Assert.Equal(0, Protocol.SolnoLor_Encrypt(A, 8, 2, first));
            Assert.Equal(0, Protocol.SolnoLor_Encrypt(B, 8, 3, second));
            Assert.Equal(0, Protocol.SolnoLor_Encrypt(B, 8, 1, third));
            Assert.Equal(first, second);
            Assert.NotEqual(first, third);
        }

        [Fact]
        public void HashesWithMD5()
        {
            char[] buffer = "abcdefghijklmnopqrstuvwxyz".ToCharArray();
            byte[] digest = new byte[16];

            Assert.Equal(0, Protocol.SolnoLor_MD5(A, buffer.Length, buffer));
            for (int i = 0; i < 16; i++)
            {
                digest[i] = (byte)buffer[i];
            }
            Assert.Equal("C3-FC-D3-D7-61-92-E4-00-7D-FB-49-6C-CA-67-E1-3B", BitConverter.ToString(digest));

            // only the given length is hashed
            buffer = "abc-and-what-follows".ToCharArray();
            Assert.Equal(0, Protocol.SolnoLor_MD5(A, 3, buffer));
            for (int i = 0; i < 16; i++)
            {
                digest[i] = (byte)buffer[i];
            }
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", BitConverter.ToString(digest));

            // no room for the digest
            Assert.Equal(0xCC, Protocol.SolnoLor_MD5(A, 3, "abc".ToCharArray()));
        }

        [Fact]
        public void KeepsTheUpdateTag()
        {
            long tag = 0;

            Assert.Equal(0, Protocol.SolnoLor_Write_UpdateTag(A, 0x7EADBEEF));
            Assert.Equal(0, Protocol.SolnoLor_Read_UpdateTag(A, ref tag));
            Assert.Equal(0x7EADBEEF, tag);
        }

        [Fact]
        public void LockRefusesCallsUntilUnLock()
        {
            long soft = 0;

            Assert.Equal(0, Protocol.SolnoLor_Lock(A));
            Assert.Equal(1, KeyDefinition.FLAG_LOCK);
            Assert.Equal(0xEC, Protocol.SolnoLor_Read_SoftID(A, ref soft));

            // the dongle keeps the lock: a new logon reads it
            KeyDefinition.FLAG_LOCK = 0;
            Assert.Equal(0, Protocol.SolnoLor_User_Logon(A, 1, 2));
            Assert.Equal(0xEC, Protocol.SolnoLor_Write_SoftID(A, 1));

            Assert.Equal(0, Protocol.SolnoLor_UnLock(A));
            Assert.Equal(0, Protocol.SolnoLor_Read_SoftID(A, ref soft));
            Assert.Equal(0, Protocol.SolnoLor_User_Logon(A, 1, 2));
            Assert.Equal(0, KeyDefinition.FLAG_LOCK);
        }

        [Fact]
        public void SetsAndReadsTheDongleClock()
        {
            long year = 0, month = 0;
            ushort day = 0, hour = 0, minute = 0, second = 0;

            Assert.Equal(0, Protocol.SolnoLor_Set_Time(A, 25, 2, 28, 23, 30, 1));
            Assert.Equal(0, Protocol.SolnoLor_Get_Time(A, ref year, ref month, ref day, ref hour, ref minute, ref second));
            Assert.Equal(new long[] { 25, 2, 28, 23, 30 }, new long[] { year, month, day, hour, minute });

            Assert.Equal(0, Protocol.SolnoLor_Set_Time(A, 26, 1, 1, 0, 0, 0));
            Assert.Equal(0, Protocol.SolnoLor_Get_Time(A, ref year, ref month, ref day, ref hour, ref minute, ref second));
            Assert.Equal(new long[] { 26, 1, 1, 0, 0 }, new long[] { year, month, day, hour, minute });

            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Now(A));
            Assert.Equal(0, Protocol.SolnoLor_Get_Time(A, ref year, ref month, ref day, ref hour, ref minute, ref second));
            Assert.Equal(DateTime.Now.Year - 2000, year);
        }

        [Fact]
        public void TimeModuleFromGivenTimes()
        {
            long days = 0;
            ushort hours = 0, year = 0, month = 0, day = 0, hour = 0;

            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 3, 26, 11, 1, 8));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_End_Time(A, 3, 26, 12, 24, 18));
            hours = 26;
            Assert.Equal(0, Protocol.SolnoLor_Check_Time_Module(A, 3, ref days, ref hours, 12, 10, 12));
            Assert.Equal(14, days);
            Assert.Equal(6, hours);

            Assert.Equal(0, Protocol.SolnoLor_Get_Module_Start_Time(A, 3, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { 26, 11, 1, 8 }, new int[] { year, month, day, hour });
            Assert.Equal(0, Protocol.SolnoLor_Get_Module_End_Time(A, 3, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { 26, 12, 24, 18 }, new int[] { year, month, day, hour });

            // erased, it starts anew
            Assert.Equal(0, Protocol.SolnoLor_Erase_Time_Module(A, 3));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 3, 27, 1, 1, 0));
        }

        [Fact]
        public void TimeModuleOnTheDongleClock()
        {
            long days = 0;
            ushort hours = 0, year = 0, month = 0, day = 0, hour = 0;

            Assert.Equal(0, Protocol.SolnoLor_Set_Time(A, 26, 6, 1, 12, 30, 1));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time_Now(A, 0));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Duration(A, 0, 3, 5));
            Assert.Equal(0, Protocol.SolnoLor_Get_Module_Start_Time(A, 0, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { 26, 6, 1, 12 }, new int[] { year, month, day, hour });
            Assert.Equal(0, Protocol.SolnoLor_Check_Time_Module_Now(A, 0, ref days, ref hours));
            Assert.Equal(3, days);
            Assert.Equal(5, hours);
        }

        [Fact]
        public void TimeModuleOnThePCClock()
        {
            long days = 0;
            ushort hours = 0, year = 0, month = 0, day = 0, hour = 0;
            DateTime now = DateTime.Now;

            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time_Now_PC(A, 31));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_End_Time(A, 31, 99, 12, 30, 23));
            Assert.Equal(0, Protocol.SolnoLor_Get_Module_Start_Time(A, 31, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { now.Year - 2000, now.Month, now.Day }, new int[] { year, month, day });
            Assert.Equal(0, Protocol.SolnoLor_Check_Time_Module_Now_PC(A, 31, ref days, ref hours));
            TimeSpan left = new DateTime(2099, 12, 30, 23, 0, 0) - new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            Assert.Equal(left.Days, days);
            Assert.Equal(left.Hours, hours);
        }

        [Fact]
        public void TellsVersionAndType()
        {
            long version = 0, type = 0;

            Assert.Equal(0, Protocol.SolnoLor_Get_Version(A, ref version));
            Assert.Equal(0x848, version);
            Assert.Equal(0, Protocol.SolnoLor_Get_Type(A, ref type));
            Assert.Equal(0x65, type);
        }
    }
}
