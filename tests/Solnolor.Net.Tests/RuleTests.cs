using System;
using Solnolor.Net.Definition;
using Xunit;

namespace Solnolor.Net.Tests
{
    // the rules and error paths the jobs rest on
    public class RuleTests : DongleTest
    {
        [Fact]
        public void HandleZeroIsRefused()
        {
            long soft = 0, type = 0;
            ushort value = 0;
            byte[] data = new byte[8];

            Assert.Equal(0xA0102, Protocol.SolnoLor_Write_SoftID(0, 1));
            Assert.Equal(0xA0102, Protocol.SolnoLor_Read_SoftID(0, ref soft));
            Assert.Equal(0xA0102, Protocol.SolnoLor_Read_Memory(0, 0, 8, data));
            Assert.Equal(0xA0102, Protocol.SolnoLor_Get_Module(0, 1, ref value));
            Assert.Equal(0xA0102, Protocol.SolnoLor_Encrypt(0, 8, 1, data));
            Assert.Equal(0xA0102, Protocol.SolnoLor_Get_Type(0, ref type));
        }

        [Fact]
        public void LockFlagRefusesCalls()
        {
            long soft = 0, tag = 0;
            ushort value = 0;
            byte[] data = new byte[8];

            KeyDefinition.FLAG_LOCK = 1;
            Assert.Equal(0xEC, Protocol.SolnoLor_Read_SoftID(A, ref soft));
            Assert.Equal(0xEC, Protocol.SolnoLor_Write_Memory(A, 0, 8, data));
            Assert.Equal(0xEC, Protocol.SolnoLor_Set_Module(A, 1, 1, 1));
            Assert.Equal(0xEC, Protocol.SolnoLor_Get_Module(A, 1, ref value));
            Assert.Equal(0xEC, Protocol.SolnoLor_Read_UpdateTag(A, ref tag));
            Assert.Equal(0xEC, Protocol.SolnoLor_Logoff(ref A));
            Assert.NotEqual(0, A);
        }

        [Theory]
        [InlineData(4090, 7)]
        [InlineData(-1, 2)]
        [InlineData(0, -1)]
        public void MemoryOutOfRange(long start, long length)
        {
            byte[] data = new byte[16];

            Assert.Equal(0xCC, Protocol.SolnoLor_Write_Memory(A, start, length, data));
            Assert.Equal(0xCC, Protocol.SolnoLor_Read_Memory(A, start, length, data));
        }

        [Fact]
        public void MemoryEndsAt4096()
        {
            byte[] data = { 1, 2, 3, 4, 5, 6 };
            byte[] back = new byte[6];

            Assert.Equal(0, Protocol.SolnoLor_Write_Memory(A, 4090, 6, data));
            Assert.Equal(0, Protocol.SolnoLor_Read_Memory(A, 4090, 6, back));
            Assert.Equal(data, back);
        }

        [Fact]
        public void ModuleAbove64()
        {
            ushort value = 0;
            byte decrease = 0;

            Assert.Equal(0xCC, Protocol.SolnoLor_Set_Module(A, 65, 1, 1));
            Assert.Equal(0xCC, Protocol.SolnoLor_Get_Module(A, 65, ref value));
            Assert.Equal(0xCC, Protocol.SolnoLor_Check_Module(A, 65, ref value, ref decrease));
            Assert.Equal(0xCC, Protocol.SolnoLor_Module_Decrase(A, 65));
        }

        [Theory]
        [InlineData("A=A+", 0xD9)]                    // too short
        [InlineData("A=A+B, I=A+B", 0xD9)]            // bad register
        [InlineData("A-A+B", 0xDA)]                   // no =
        [InlineData("A=A+1, B=B+C", 0xDB)]            // immediate in the first instruction
        [InlineData("A=A+B, B=B+1", 0xDC)]            // immediate in the last instruction
        [InlineData("A=A+B, B=B+64, C=C+D", 0xDD)]    // immediate above 63
        public void BadArithmeticRules(string rule, long error)
        {
            Assert.Equal(error, Protocol.SolnoLor_Write_Arithmetic(A, 0, rule.ToCharArray()));
        }

        [Fact]
        public void KeyNumberAndLength()
        {
            byte[] data = new byte[16];

            Assert.Equal(0xE0, Protocol.SolnoLor_Generate_Key(A, 0));
            Assert.Equal(0xE0, Protocol.SolnoLor_Generate_Key_Via_Seed(A, 4, 1, 2, 3, 4));
            Assert.Equal(0xE0, Protocol.SolnoLor_Encrypt(A, 8, 4, data));
            Assert.Equal(0xE0, Protocol.SolnoLor_Decrypt(A, 8, 0, data));
            Assert.Equal(0xCC, Protocol.SolnoLor_Encrypt(A, 12, 1, data));
            Assert.Equal(0xCC, Protocol.SolnoLor_Decrypt(A, 7, 1, data));
        }

        [Fact]
        public void TimeModuleRules()
        {
            long days = 0;
            ushort hours = 0;

            Assert.Equal(0xA0104, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 32, 26, 1, 1, 0));
            Assert.Equal(0xA0104, Protocol.SolnoLor_Erase_Time_Module(A, 32));

            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 2, 26, 3, 10, 8));
            Assert.Equal(0xCD, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 2, 26, 3, 11, 8));
            Assert.Equal(0xCD, Protocol.SolnoLor_Set_Time_Module_Start_Time_Now_PC(A, 2));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_End_Time(A, 2, 26, 4, 10, 8));

            hours = 26;
            Assert.Equal(0xE9, Protocol.SolnoLor_Check_Time_Module(A, 2, ref days, ref hours, 3, 10, 7));
            hours = 26;
            Assert.Equal(0xEB, Protocol.SolnoLor_Check_Time_Module(A, 2, ref days, ref hours, 4, 10, 9));
            hours = 26;
            Assert.Equal(0, Protocol.SolnoLor_Check_Time_Module(A, 2, ref days, ref hours, 4, 10, 8));
            Assert.Equal(0, days);
            Assert.Equal(0, hours);
        }

        [Fact]
        public void DurationEndsAcrossMonthAndYear()
        {
            long days = 0;
            ushort hours = 0, year = 0, month = 0, day = 0, hour = 0;

            // 48 hours from 10 December 2026, 10:00
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 4, 26, 12, 10, 10));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Duration(A, 4, 0, 48));
            Assert.Equal(0, Protocol.SolnoLor_Get_Module_End_Time(A, 4, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { 26, 12, 12, 10 }, new int[] { year, month, day, hour });
            hours = 26;
            Assert.Equal(0, Protocol.SolnoLor_Check_Time_Module(A, 4, ref days, ref hours, 12, 11, 4));
            Assert.Equal(1, days);
            Assert.Equal(6, hours);

            // 10 days from 20 November: day 30; 15 days 20 hours from 20 December, 9:00: 5 January, 5:00
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 5, 26, 11, 20, 0));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Duration(A, 5, 10, 0));
            Assert.Equal(0, Protocol.SolnoLor_Get_Module_End_Time(A, 5, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { 26, 11, 30, 0 }, new int[] { year, month, day, hour });
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 6, 26, 12, 20, 9));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Duration(A, 6, 15, 20));
            Assert.Equal(0, Protocol.SolnoLor_Get_Module_End_Time(A, 6, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { 27, 1, 5, 5 }, new int[] { year, month, day, hour });

            // 30 days from 30 January 2027, 8:00 end on 1 March
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time(A, 7, 27, 1, 30, 8));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Duration(A, 7, 30, 0));
            Assert.Equal(0, Protocol.SolnoLor_Get_Module_End_Time(A, 7, ref year, ref month, ref day, ref hour));
            Assert.Equal(new[] { 27, 3, 1, 8 }, new int[] { year, month, day, hour });
            hours = 27;
            Assert.Equal(0, Protocol.SolnoLor_Check_Time_Module(A, 7, ref days, ref hours, 2, 10, 8));
            Assert.Equal(19, days);
            Assert.Equal(0, hours);

            // a duration with no start ends before any time
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Duration(A, 8, 30, 0));
            hours = 27;
            Assert.Equal(0xEB, Protocol.SolnoLor_Check_Time_Module(A, 8, ref days, ref hours, 2, 10, 8));
        }

        [Fact]
        public void DurationSetBeforeTheStartIsKept()
        {
            long days = 0;
            ushort hours = 0;

            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Duration(A, 1, 30, 0));
            Assert.Equal(0, Protocol.SolnoLor_Set_Time_Module_Start_Time_Now_PC(A, 1));
            Assert.Equal(0, Protocol.SolnoLor_Check_Time_Module_Now_PC(A, 1, ref days, ref hours));
            Assert.Contains(days * 24 + hours, new long[] { 720, 719 });
        }

        [Fact]
        public void ClockFieldOutOfRange()
        {
            Assert.Equal(0xFFFF, Protocol.SolnoLor_Set_Time(A, 0, 1, 1, 1, 1, 1));
            Assert.Equal(0xFFFF, Protocol.SolnoLor_Set_Time(A, 26, 1, 1, 1, 60, 1));
        }

        [Fact]
        public void TypeOfADongleWithoutAClock()
        {
            long year = 0, month = 0, type = 0;
            ushort day = 0, hour = 0, minute = 0, second = 0;

            Assert.Equal(0, Protocol.SolnoLor_User_Logon(B, 5, 6));
            Assert.Equal(0xE7, Protocol.SolnoLor_Set_Time_Now(B));
            Assert.Equal(0xE6, Protocol.SolnoLor_Get_Time(B, ref year, ref month, ref day, ref hour, ref minute, ref second));
            Assert.Equal(0, Protocol.SolnoLor_Get_Type(B, ref type));
            Assert.Equal(0x67, type);
        }
    }
}
