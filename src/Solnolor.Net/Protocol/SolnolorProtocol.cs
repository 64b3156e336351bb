using System;
using System.Security;
using System.Linq;
using System.Text;
using Solnolor.Net.Definition;
using Solnolor.Net.Communication;
using Solnolor.Net.HID;

namespace Solnolor.Net.Protocol
{
    public class SolnolorProtocol
    {
        static CommunicationLayer commLayer = new CommunicationLayer();
        static HIDDeviceManager KeyManager = new HIDDeviceManager();

        internal long GetStatusCode(byte scode)
        {
            if (0x5A == scode)
            {
                return 0;
            }
            else if (0x62 == scode)
            {
                return 0xA0121;
            }
            else if (0x61 == scode)
            {
                return 0xA0122;
            }
            else if (0x63 == scode)
            {
                return 0xA0104;
            }
            else if (0x64 == scode)
            {
                return 0xA0123;
            }
            else if (0x6E == scode)
            {
                return 0xA01FF;
            }

            return 0xA01FF;
        }

        /*
         * Push and Pop User, then change cryptographic status,
         * On entry:
         *	handle: 		 HID handle
         *  PP:              Push or Pop
         * On exit:
         *	return:		 0,no error; else,fail.
        */
        internal long Dongle_PPUser(long handle, byte PP)
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            dataBuf[0] = PP;
            dataBuf[1] = PP;
            dataBuf[2] = PP;

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_PushPopUser,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                return status;
            }
            return 0xCA;// KEY_ERR_UNKNOWN
        }

        /*
         * get dongle HID to locate dongle
         * On entry:
         *	handle:       HID handle
         * On exit:
         *	buffer4:       4 bytes buffer pointer to return HID
         *	return:        0,no error;else, fail.
         */
        public long SolnoLor_GetHID(
            long handle,
            byte[] buffer4
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            // 初始化命令
            dataBuf[0] = 0x40;
            dataBuf[1] = 0x4A;
            dataBuf[2] = 0x4B;

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_GETHID,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                buffer4[0] = sourceBuf[5];
                buffer4[1] = sourceBuf[6];
                buffer4[2] = sourceBuf[7];
                buffer4[3] = sourceBuf[8];
                return status;
            }
            return 0xCA;// KEY_ERR_UNKNOWN
        }

        /*
         * detect all existing dongles
         * On entry:
         * On exit:
         *	pHandle:       pointer to return HIDs
         *  pHID:          pointer to return dognum devides' HID
         *  pdognum:       pointer to return number of detect devides
         *	return:        0,no error; else,fail.
         */
        public long SolnoLor_Find(
            out long[] pHandle,
            out long[] pHID,
            ref long dognum
        )
        {
            long status;
            long HidIndex = 0;
            byte[] buffer4 = new byte[4];
            pHID = new long[32];

            // 注册加密狗
            status = commLayer.Protocol_EnumDevices(
                1027,
                50560,
                0,
                out pHandle,
                ref dognum
            );

            // 检查错误
            if (0 != status)
            {
                return 0xC8; // KEY_ERR_FINDDONGLE
            }

            // 循环获取 HID
            for (HidIndex = 0; HidIndex < dognum; HidIndex++)
            {
                Array.Clear(buffer4, 0, 4);// a dongle that doesn't answer gets HID 0
                status = SolnoLor_GetHID(pHandle[HidIndex], buffer4);
                pHID[HidIndex] = buffer4[3];
                pHID[HidIndex] = pHID[HidIndex] << 8; pHID[HidIndex] += buffer4[2];
                pHID[HidIndex] = pHID[HidIndex] << 8; pHID[HidIndex] += buffer4[1];
                pHID[HidIndex] = pHID[HidIndex] << 8; pHID[HidIndex] += buffer4[0];
            }

            return 0;
        }

        /*
         * write User ID into dongle
         * On exit:
         *	pHandle: 		 encryption module HID
         *  SoftID:          User ID
         * On exit:
         *	return:		 0,no error; else,fail.
         */
        public long SolnoLor_Write_SoftID(
            long pHandle,
            long pSoftID
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            dataBuf[3] = (byte)pSoftID;
            dataBuf[4] = (byte)(pSoftID >> 8);
            dataBuf[5] = (byte)(pSoftID >> 16);
            dataBuf[6] = (byte)(pSoftID >> 24);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_WRITE_USERID,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                return 0;
            }
            return 0xCB;// KEY_ERR_SETUSERID
        }

        /*
         * Read Dongle Data
         * On entry:
         * *	handle: 		 HID handle
         *	DataType: 		 Data type(01-Data,02-MCU)
         *  Address:		 Data Address
         * On exit:
         *	buffer16:		 16 bytes buffer pointer to return data
         *  return:		     0,no error;else fail
         */
        internal long Dongle_ReadData(
            long handle,
            byte DataType,
            long Address,
            byte[] buffer16
        )
        {
            long status;
            long i = 0;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            // 初始化命令
            dataBuf[0] = DataType;
            dataBuf[1] = (byte)(Address >> 8);
            dataBuf[2] = (byte)(Address & 0xFF);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_READDATA,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                for (i = 0; i < 16; i++) buffer16[i] = sourceBuf[i + 5];
                return 0;
            }
            return 0xEC;// KEY_ERR_LOCK
        }

        /*
         * Write Dongle Data
         * On entry:
         * *	handle: 		 HID handle
         *	 DataType: 		 Data type(01-Data,02-MCU)
         *  Address:		 Data Address
         *	 buffer16:		 16 bytes buffer pointer to write data
         * On exit:
         *	 return:		 0,no error;else fail
         */
        internal long Dongle_WriteData(
            long handle,
            byte DataType,
            long Address,
            byte[] buffer16
        )
        {
            long status;
            long i = 0;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            // 初始化命令
            dataBuf[0] = DataType;
            dataBuf[1] = (byte)(Address >> 8);
            dataBuf[2] = (byte)(Address & 0xFF);

            // 填充密钥数据
            for (i = 0; i < 16; i++) dataBuf[i + 3] = buffer16[i];

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_WRITEDATA,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                return 0;
            }
            return 0xEC;// KEY_ERR_LOCK
        }

        /*
         * User Login
         * On entry:
         *	pHandle: 		    encryption module HID
         *	pPassword1:	        Password passing to dongle
         *	pPassword2:	        Password passing to dongle
         * On exit:
         *	return:		0,no error; else,fail.
         */
        public long SolnoLor_User_Logon(
            long pHandle,
            ushort pPassword1,
            ushort pPassword2
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];
            byte datatype = 0x10; // DATAMEM 
            long address = 0x1E0; // ROMADDR_U 480

            // 初始化命令
            dataBuf[3] = (byte)pPassword1;
            dataBuf[4] = (byte)(pPassword1 >> 8);
            dataBuf[5] = (byte)pPassword2;
            dataBuf[6] = (byte)(pPassword2 >> 8);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_CHECKPASSWORD,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                status = Dongle_ReadData(pHandle, datatype, address, sourceBuf);
                if (0 == status)
                {
                    KeyDefinition.FLAG_LOCK = sourceBuf[15];
                    return 0;
                }
                return 0xD0;// KEY_ERR_READDATA
            }
            return 0xCA;// KEY_ERR_UNKNOWN
        }

        /*
         * 厂商User Login
         * On entry:
         *	pHandle: 		encryption module HID
         *	password1:	    Password passing to dongle
         *	password2:	    Password passing to dongle
         *	password3:	    Password passing to dongle
         *	password4:	    Password passing to dongle
         * On exit:
         *	return:		0,no error; else,fail.
        */
        public long SolnoLor_Vender_Logon(
            long pHandle,
            ushort pPassword1,
            ushort pPassword2,
            ushort pPassword3,
            ushort pPassword4
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];
            byte datatype = 0x10; // DATAMEM
            long address = 0x1E0; // ROMADDR_U 480

            // 初始化命令
            dataBuf[3] = (byte)pPassword1;
            dataBuf[4] = (byte)(pPassword1 >> 8);
            dataBuf[5] = (byte)pPassword2;
            dataBuf[6] = (byte)(pPassword2 >> 8);
            dataBuf[7] = (byte)pPassword3;
            dataBuf[8] = (byte)(pPassword3 >> 8);
            dataBuf[9] = (byte)pPassword4;
            dataBuf[10] = (byte)(pPassword4 >> 8);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_CHECKPASSWORD,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                status = Dongle_ReadData(pHandle, datatype, address, sourceBuf);
                if (0 == status)
                {
                    KeyDefinition.FLAG_LOCK = sourceBuf[15];
                    return 0;
                }
                return 0xD0;// KEY_ERR_READDATA
            }
            return 0xCA;// KEY_ERR_UNKNOWN
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 锁定加密模块,将不能继续对加密模块进行读写操作
         * On entry:
         *	handle:       加密锁HID
         * On exit:
         *	return:      0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Lock(
            long pHandle
        )
        {
            byte datatype = 0x10; // DATAMEM
            long address = 0x1E0; // ROMADDR_U 480
            byte[] buffer16 = new byte[24];
            
            // 读取数据区数据
            long status = Dongle_ReadData(pHandle, datatype, address, buffer16);
            if (0 == status)
            {
                buffer16[15] = 1;
                status = Dongle_WriteData(pHandle, datatype, address, buffer16);
                if (0 != status)
                {
                    return 0xD0;// KEY_ERR_READDATA
                }
                KeyDefinition.FLAG_LOCK = 1;
            }
            else
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 解除锁定,允许对加密模块进行读写操作
         * On entry:
         *	handle:        加密锁HID
         * On exit:
         *	return:       0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_UnLock(
            long pHandle
        )
        {
            byte datatype = 0x10; // DATAMEM
            long address = 0x1E0; // ROMADDR_U 480
            byte[] buffer16 = new byte[24];

            // 读取数据区数据
            long status = Dongle_ReadData(pHandle, datatype, address, buffer16);
            if (0 == status)
            {
                buffer16[15] = 0;
                status = Dongle_WriteData(pHandle, datatype, address, buffer16);
                if (0 != status)
                {
                    return 0xD0;// KEY_ERR_READDATA
                }
                KeyDefinition.FLAG_LOCK = 0;
            }
            else
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            return 0;
        }

        /*
         * read user ID from dongle
        *  On exit:
        *	handle: encryption module HID
        *  SoftID: Read User ID
        *  return: 0,no error; else, fail.
        */
        public long SolnoLor_Read_SoftID(
            long pHandle,
            ref long pSoftID
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            pSoftID = 0;

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_READ_USERID,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                pSoftID = sourceBuf[8];
                pSoftID = pSoftID << 8; pSoftID = pSoftID + sourceBuf[7];
                pSoftID = pSoftID << 8; pSoftID = pSoftID + sourceBuf[6];
                pSoftID = pSoftID << 8; pSoftID = pSoftID + sourceBuf[5];
                return 0;
            }
            return 0xD4;// KEY_ERR_READUSERID
        }

        /*
         * read memory from Dongle
         * On entry:
         *	handle:                encryption module HID
         *	StartAddress:          Memory Start Address
         *	BufferLength:          length of pBuffer
         * On exit:
         *	pBuffer:       pointer to return the read data
         *	return:        0,no error; else, fail.
         */
        public long SolnoLor_Read_Memory(
            long pHandle,
            long pStartAddress,
            long pBufferLength,
            byte[] pBuffer
        )
        {
            long status,
                 MCUAddress,
                 Address,
                 LocalAddress;
            long begin = 0;
            byte[] dataArray = new byte[16];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pStartAddress > 4096)                            // 映射内存4096
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (pStartAddress + pBufferLength > 4096)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (pStartAddress < 0 || pBufferLength < 0)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 处理非16字节的起始
            long start = pStartAddress + 16;                      // 应该除数据区外保留16
            long length = pBufferLength;
            if (start % 16 != 0) 
            {
                Address = start;
                MCUAddress = Address / 480 + 1;
                Address = (Address / 16) * 16;
                LocalAddress = Address - (MCUAddress - 1) * 480;
                status = Dongle_ReadData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xCF;// KEY_ERR_READBUFFER
                }
                for (long ii = start - Address; ii < 16 && begin < length; ii++, begin++)
                {
                    pBuffer[begin] = dataArray[ii];
                }
                if (status != 0)
                {
                    return 0xCF;// KEY_ERR_READBUFFER
                }
                Address += 16;
            }
            else 
            {
                Address = start;
            }

            // 剩下的整数字节
            long times = (start + length - Address) / 16;
            for (int ii = 0; ii < times; ii++)
            {
                MCUAddress = Address / 480 + 1;
                LocalAddress = Address - (MCUAddress - 1) * 480;
                begin = Address - start;
                status = Dongle_ReadData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xCF;// KEY_ERR_READBUFFER
                }
                for (int jj = 0; jj < 16; jj++)
                {
                    pBuffer[begin++] = dataArray[jj];
                }
                Address += 16;
            }

            // 处理剩余的非16字节
            if (start + length > Address)
            {
                MCUAddress = Address / 480 + 1;
                LocalAddress = Address - (MCUAddress - 1) * 480;
                begin = Address - start;
                status = Dongle_ReadData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xCF;// KEY_ERR_READBUFFER
                }
                for (long ii = 0; ii < start + length - Address && begin < length; ii++)
                {
                    pBuffer[begin++] = dataArray[ii];
                }
                if (status != 0)
                {
                    return 0xCF;// KEY_ERR_READBUFFER
                }
            }
            return 0;
        }

        /*
         * write memory to Dongle
         * On entry:
         * 	pHandle:       encryption module HID
         *  StartAddress:  write buffer Start address of memory
         *	BufferLength:  write buffer length
         *	pBuffer:       pointer of write buffer pointer
         * On exit:
         *	return:        0,no error; else, fail.
         */
        public long SolnoLor_Write_Memory(
            long pHandle,
            long pStartAddress,
            long pBufferLength,
            byte[] pBuffer
        )
        {
            long status,
                 MCUAddress,
                 Address,
                 LocalAddress;
            long begin = 0;
            byte[] dataArray = new byte[16];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pStartAddress > 4096)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (pStartAddress + pBufferLength > 4096)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (pStartAddress < 0 || pBufferLength < 0)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 处理非16字节的起始
            long start = pStartAddress + 16;                     // 除数据区的16
            long length = pBufferLength;
            if (start % 16 != 0) 
            {
                Address = start;
                MCUAddress = Address / 480 + 1;
                Address = (Address / 16) * 16;
                LocalAddress = Address - (MCUAddress - 1) * 480;
                status = Dongle_ReadData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xD0;// KEY_ERR_READDATA
                }
                for (long ii = start - Address; ii < 16 && begin < length; ii++, begin++)
                {
                    dataArray[ii] = pBuffer[begin];
                }

                status = Dongle_WriteData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xD0;// KEY_ERR_READDATA
                }
                Address += 16;
            }
            else
            {
                Address = start;
            }
 
            // 剩下的整数字节
            long times = (start + length - Address) / 16;
            for (int ii = 0; ii < times; ii++)
            {
                MCUAddress = Address / 480 + 1;
                LocalAddress = Address - (MCUAddress - 1) * 480;
                begin = Address - start;
                for (int jj = 0; jj < 16; jj++)
                {
                    dataArray[jj] = pBuffer[begin++];
                }
                status = Dongle_WriteData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xD0;// KEY_ERR_READDATA
                }
                Address += 16;
            }

            // 处理剩余的非16字节
            if (start + length > Address)
            {
                MCUAddress = Address / 480 + 1;
                LocalAddress = Address - (MCUAddress - 1) * 480;
                begin = Address - start;
                status = Dongle_ReadData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xD0;// KEY_ERR_READDATA
                }
                for (int ii = 0; ii < start + length - Address && begin < length; ii++)
                {
                    dataArray[ii] = pBuffer[begin++];
                }
                status = Dongle_WriteData(pHandle, (byte)MCUAddress, LocalAddress, dataArray);
                if (status != 0)
                {
                    return 0xD0;// KEY_ERR_READDATA
                }
            }

            return 0;
        }

        /*
        * generate four 16-bits number
        * On entry:
        *	pHandle: encryption module HID
        *	Result1: 1st pointer of return result buffer
        *	Result2: 2nd pointer of return result buffer
        *	Result3: 3rd pointer of return result buffer
        *	Result4: 4th pointer of return result buffer
        * On exit:
        *	return: 0,no error; else, fail.
        */
        public long SolnoLor_Random(
            long pHandle,
            ref ushort pReturn1,
            ref ushort pReturn2,
            ref ushort pReturn3,
            ref ushort pReturn4
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC; // KEY_ERR_LOCK
            }

            pReturn1 = 0;
            pReturn2 = 0;
            pReturn3 = 0;
            pReturn4 = 0;

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_READRANDOM,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                pReturn1 = sourceBuf[5];
                pReturn1 = (ushort)(pReturn1 << 8); pReturn1 = (ushort)(pReturn1 + sourceBuf[6]);
                pReturn2 = sourceBuf[7];
                pReturn2 = (ushort)(pReturn2 << 8); pReturn2 = (ushort)(pReturn2 + sourceBuf[8]);
                pReturn3 = sourceBuf[9];
                pReturn3 = (ushort)(pReturn3 << 8); pReturn3 = (ushort)(pReturn3 + sourceBuf[10]);
                pReturn4 = sourceBuf[11];
                pReturn4 = (ushort)(pReturn4 << 8); pReturn4 = (ushort)(pReturn4 + sourceBuf[12]);
                return 0;
            }
            return 0xD1;// KEY_ERR_RANDOM
        }

        /*
        * generate four 16-bits number via specified Seed
        * On entry:
        *	pHandle: encryption module HID
        *	Seed: 32-bits seed
        *	Result1,Result2,Result3,Result4: four 16-bits result
        * On exit:
        *	return: 0,no error; else, fail.
        */
        public long SolnoLor_Seed(
            long pHandle,
            long pSeed,
            ref ushort pReturn1,
            ref ushort pReturn2,
            ref ushort pReturn3,
            ref ushort pReturn4
        )
        {
            long status;
            ushort temp1,
                   temp2;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            dataBuf[3] = (byte)((pSeed >> 24) & 0xFF);
            dataBuf[4] = (byte)((pSeed >> 16) & 0xFF);
            dataBuf[5] = (byte)((pSeed >> 8) & 0xFF);
            dataBuf[6] = (byte)(pSeed & 0xFF);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_SEEDCODE,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                pReturn1 = sourceBuf[6];
                pReturn1 = (ushort)(pReturn1 << 8); pReturn1 = (ushort)(pReturn1 + sourceBuf[5]);
                pReturn2 = sourceBuf[8];
                pReturn2 = (ushort)(pReturn2 << 8); pReturn2 = (ushort)(pReturn2 + sourceBuf[7]);
                pReturn3 = sourceBuf[10];
                pReturn3 = (ushort)(pReturn3 << 8); pReturn3 = (ushort)(pReturn3 + sourceBuf[9]);
                pReturn4 = sourceBuf[12];
                pReturn4 = (ushort)(pReturn4 << 8); pReturn4 = (ushort)(pReturn4 + sourceBuf[11]);

                temp1 = (ushort)(pReturn1 >> 8);
                temp2 = (ushort)(pReturn1 << 8);
                pReturn1 = (ushort)(temp1 + temp2);

                temp1 = (ushort)(pReturn2 >> 8);
                temp2 = (ushort)(pReturn2 << 8);
                pReturn2 = (ushort)(temp1 + temp2);

                temp1 = (ushort)(pReturn3 >> 8);
                temp2 = (ushort)(pReturn3 << 8);
                pReturn3 = (ushort)(temp1 + temp2);

                temp1 = (ushort)(pReturn4 >> 8);
                temp2 = (ushort)(pReturn4 << 8);
                pReturn4 = (ushort)(temp1 + temp2);

                return 0;
            }
            return 0xD1;// KEY_ERR_RANDOM
        }

        /*
        * close the module
        * On entry:
        *	pHandle: encryption module HID
        * On exit:
        *	return: 0,no error; else, fail.
        */
        public long SolnoLor_Logoff(ref long pHandle)
        {
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            if (0 != pHandle)
            {
                KeyManager.ReleaseOneDevice(pHandle);
                pHandle = 0;
            }
            return 0;
        }

        /*
         * Set User Module
         * On entry:
         *	pHandle: encryption module HID
         *	Module:	module number
         *	Value:  module value
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Set_Module(
            long pHandle,
            ushort pModule,
            ushort pValue,
            byte pDecrease
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pModule > 64)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 初始化命令
            dataBuf[0] = (byte)pModule;
            dataBuf[1] = pDecrease;
            dataBuf[3] = (byte)(pValue >> 8);
            dataBuf[4] = (byte)(pValue & 0xFF);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_WRITEMODULE,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                return 0;
            }
            return 0xD4;// KEY_ERR_READUSERID
        }

        /*
         * Get user module
         * On entry:
         *	pHandle: encryption module HID
         *	Module: module number
         * On exit:
         *	Value: pointer to return module value
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Get_Module(
            long pHandle,
            ushort pModule,
            ref ushort pValue
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC; // KEY_ERR_LOCK
            }
            if (pModule > 64)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 初始化命令
            dataBuf[0] = (byte)(pModule * 2);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_READMODULE,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                pValue = sourceBuf[5];
                pValue = (ushort)(pValue << 8);
                pValue = (ushort)(pValue + sourceBuf[6]);
                return 0;
            }
            return 0xD4;// KEY_ERR_READUSERID
        }

        /*
        * Check if a specified module is initialized or can be decreased
        * On entry:
        *	pHandle: encryption module HID
        *	Module : module number
        * On exit:
        *	Value  : module value
        *	Decrease: falg to decrease
        * On exit:
        *	return: 0,no error; else, fail.
        */
        public long SolnoLor_Check_Module(
            long pHandle,
            ushort pModule,
            ref ushort pValue,
            ref byte pDecrease
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pModule > 63)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_CHECKMOD,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                pValue = (ushort)((sourceBuf[pModule / 8 + 5] >> (pModule % 8)) & 0x01);
                pDecrease = (byte)((sourceBuf[pModule / 8 + 13] >> (pModule % 8)) & 0x01);
                return 0;
            }
            return 0xD4;// KEY_ERR_READUSERID
        }


        /*
         * decrease the value of a module
         * On entry:
         *	pHandle: encryption module HID
         *	Module: module number
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Module_Decrase(
            long pHandle,
            ushort pModule
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pModule > 64)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 初始化命令
            dataBuf[0] = (byte)pModule;
            dataBuf[1] = 1;

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_DECREASE,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                return 0;
            }
            return 0xD8;// KEY_ERR_DECREASEERROR
        }

        /*
         * check the alg string if it's validate
         * On entry: 
         *	pAlg:  the alg string to be checked
         * On exit:
         *	return: 0,no error; else, fail.
         */
        long CheckAlgValidate(char[] mAlg)
        {
            long ii;
            long jj;
            long count;
            char[] noSpaceAlg = new char[250];

            // 去除规则串中的空格       
            long AlgLength = mAlg.Length;
            for (ii = 0, count = 0; ii < AlgLength; ii++)
            {
                if (mAlg[ii] != ' ')
                {
                    noSpaceAlg[count] = mAlg[ii];
                    count++;
                }
            }

            // 检查是否有非法字符出现
            char[] cheakChar = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', '+', '-', '<', '*', '^', '|', '?', '=', '&', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', ',' };
            bool isValidChar = false;
            for (ii = 0; ii < count; ii++)
            {
                for (jj = 0; jj < cheakChar.LongLength; jj++)
                {
                    if (noSpaceAlg[ii] == cheakChar[jj])
                    {
                        isValidChar = true;
                        break;
                    }
                }

                if (!isValidChar)
                {
                    return 0xD9;// 计算规则错误
                }
                else
                {
                    isValidChar = false;
                }

                if (noSpaceAlg[ii] >= 'a' && noSpaceAlg[ii] <= 'h')
                {
                    noSpaceAlg[ii] -= ' ';
                }
            }

            // 规则正确性检查
            bool isStart = true;
            bool isEnd = false;
            char[] OPset = { '&', '+', '-', '<', '*', '^', '|', '?' };
            if (count < 5)
            {
                return 0xD9;			// 计算规则错误，或者字符数小于5
            }
            else if (count == 5)      // 只有5个字符
                isEnd = true;
            if (count == 6)
            {
                return 0xDB;
            }


            int registeFlag = 1;			// 寄存器结构的表示
            for (ii = 0; ii < count; ii++)
            {
                // 拆分前的小于5字符处理
                if (ii + 5 >= count)
                {
                    isEnd = true;
                }

                // 固定结构的检验
                if (noSpaceAlg[ii] == ',')
                    registeFlag = 1;
                else
                {

                    // A 寄存器
                    if (registeFlag == 1)
                    {
                        if (noSpaceAlg[ii] < 'A' || noSpaceAlg[ii] > 'H')
                        {
                            return 0xD9;	// 计算规则错误，或者字符数小于5
                        }
                    }

                    // =
                    if (registeFlag == 2 && noSpaceAlg[ii] != '=')
                    {
                        return 0xDA;// 计算规则设置错误
                    }

                    // B 寄存器
                    if (registeFlag == 3)
                    {
                        if (noSpaceAlg[ii] < 'A' || noSpaceAlg[ii] > 'H')
                        {
                            return 0xD9;	// 计算规则错误，或者字符数小于5
                        }
                    }

                    // 运算参数1
                    if (registeFlag == 4)
                    {
                        // 检查是否有非法字符
                        bool opFlag = false;
                        for (jj = 0; jj < OPset.Length; jj++)
                        {
                            if (noSpaceAlg[ii] == OPset[jj])
                            {
                                opFlag = true;
                                break;
                            }
                        }
                        if (!opFlag)
                        {
                            return 0xDA;// 计算规则设置错误
                        }
                    }

                    // 运算种类和立即数判断
                    if (registeFlag == 5)
                    {
                        int immediateNum = 0;
                        bool opFlag = false;

                        for (jj = 0; jj < OPset.Length; jj++)
                        {
                            if (noSpaceAlg[ii] == OPset[jj])
                            {
                                opFlag = true;
                            }
                            if (noSpaceAlg[ii + 1] == OPset[jj])
                            {
                                opFlag = true;
                            }
                        }
                        if (noSpaceAlg[ii] >= 'A' && noSpaceAlg[ii] <= 'H')
                        {
                            ; //没问题 
                        }
                        else
                        {
                            if (noSpaceAlg[ii] == '=')
                            {
                                return 0xD9;// 计算规则错误，或者字符数小于5
                            }
                            // 第二个参数继续为运算符
                            if (opFlag)
                            {
                                return 0xD9;	// 计算规则错误，或者字符数小于5
                            }

                            if (isEnd || isStart)
                            {
                                if (isStart)
                                {
                                    return 0xDB;
                                }
                                return 0xDC;
                            }

                            // 只有立即数的情况
                            if (noSpaceAlg[ii + 1] == ',')
                            {
                                if (noSpaceAlg[ii] < '0' || noSpaceAlg[ii] > '9')
                                {
                                    return 0xD9;// 计算规则错误，或者字符数小于5
                                }
                                else
                                    immediateNum = noSpaceAlg[ii] - '0';
                            }
                            else
                            {	// 两位数字的立即数
                                immediateNum = (noSpaceAlg[ii] - '0') * 10 + (noSpaceAlg[ii + 1] - '0');
                                if (immediateNum > 63)
                                    return 0xDD;
                                else
                                    ii++;
                            }
                        }
                    }

                    // 运算结构判断
                    if (registeFlag == 5)
                    {
                        registeFlag = 1;
                        isStart = false;
                    }
                    else
                        registeFlag++;
                }
            }
            return 0;
        }

        /*
         * Write calculation arithmetic
         * On entry:
         *	pHandle: encryption module HID
         *	pBuffer: arithmetic string
         * On exit:
         *	return: 0,no error; else, fail.
         */
        private int Dongle_WriteArith(
            long handle,
            long item,
            int Data
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            // 初始化命令
            dataBuf[0] = (byte)item;
            dataBuf[3] = (byte)Data;
            dataBuf[4] = (byte)(Data >> 8);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_WRITEARITH,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                return 0;
            }
            return 0xD4;
        }

        /*
         * convert rule to hex
         * On entry:
         *	mAlg: Alg string to be converted
         * On exit:
         *	return:   the bool value to be wrote into dongle
         */
        private bool WriteAlg(
            long handle,
            ushort mStartAddr,
            char[] mAlg
        )
        {
            long addrSize = mAlg.Length;

            long size;
            char[] alg = new char[250];

            int hexData;
            long offset;


            long i = 0, location = 0;

            // 去除规则串中的空格
            offset = 0;
            size = 0;
            for (offset = 0; offset < addrSize; offset++)
            {
                if (mAlg[offset] != ' ')
                {
                    alg[size] = mAlg[offset];
                    size++;
                }
            }

            // 判断成中缀表达式的顺序
            i = 1;
            offset = 0;
            while (alg[offset] != 0)
            {
                if (alg[offset] == ',')
                {
                    i++;
                }
                offset++;
            }

            // 检查是否有非法字符出现
            char[] cheakChar = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', '+', '-', '<', '*', '^', '|', '?', '=', '&', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', ',' };
            bool isValidChar = false;
            offset = 0;
            while (offset < size)
            {
                i = 0;
                while (i < cheakChar.Length)
                {
                    if (alg[offset] == cheakChar[i])
                    {
                        isValidChar = true;
                    }
                    i++;
                }
                if (isValidChar == false)
                {
                    size = i + 1;
                }
                else
                {
                    isValidChar = false;
                }
                if (alg[offset] >= 'a' && alg[offset] <= 'h')
                {
                    alg[offset] -= ' ';
                }
                offset++;
            }

            // 规则正确性检查
            long ii;
            bool isStart = true;
            bool isEnd = false;
            char[] OPset = { '+', '-', '<', '*', '^', '&', '|', '?' };
            if (size == 5)
            {
                isEnd = true;
            }
            if (size == 6)
            {
                return false;
            }

            location = 0;							// 基址定位

            hexData = 0;
            offset = location + mStartAddr;								// 加上基址找到首址
            i = 0;
            ii = 1;

            for (i = 0; i < size; i++)
            {
                if (i + 5 >= size)
                {
                    isEnd = true;
                }
                if (alg[i] == ',')
                    ii = 1;
                else
                {
                    if (ii == 1)						// 第一个数值查询
                    {
                        if (alg[i] < 'A' || alg[i] > 'H')
                        {
                            return false;
                        }

                        hexData += (alg[i] - 'A') << 13;
                    }

                    // =检查
                    if (ii == 2 && alg[i] != '=')
                    {
                        return false;
                    }

                    if (ii == 3)						// 第二个数值查询
                    {
                        if (alg[i] < 'A' || alg[i] > 'H')
                        {
                            return false;
                        }

                        hexData += (alg[i] - 'A') << 10;
                    }

                    if (ii == 4)						// 检查并写入运算种类
                    {
                        // 检查是否有非法字符
                        bool tmpFlag = false;
                        int jj = 0;
                        while (jj < OPset.Length)
                        {
                            if (alg[i] == OPset[jj])
                            {
                                tmpFlag = true;
                            }
                            jj++;
                        }
                        if (tmpFlag == false)
                        {
                            return false;
                        }

                        jj = 0;
                        while (jj < 7)
                        {
                            if (alg[i] == OPset[jj]) break;
                            jj++;
                        }

                        hexData += jj << 7;
                    }

                    if (ii == 5)						// 检查是否为立即数
                    {
                        int immediateNum = 0;
                        bool tmpFlag = false;

                        int jj = 0;
                        while (jj < OPset.Length)
                        {
                            if (alg[i] == OPset[jj])
                            {
                                tmpFlag = true;
                            }
                            if (alg[i + 1] == OPset[jj])
                            {
                                tmpFlag = true;
                            }
                            jj++;
                        }
                        if (alg[i] >= 'A' && alg[i] <= 'H')
                        {
                            hexData += (alg[i] - 'A') << 3;
                        }
                        else
                        {
                            if (alg[i] == '=')
                            {
                                return false;
                            }
                            if (tmpFlag == true)
                            {
                                return false;
                            }

                            if (isEnd || isStart)
                            {
                                return false;
                            }

                            if (alg[i + 1] == ',')
                            {
                                if (alg[i] < '0' || alg[i] > '9')
                                {
                                    return false;
                                }
                                else
                                {
                                    immediateNum = alg[i] - '0';
                                    hexData += immediateNum + 0x40;
                                }
                            }
                            else
                            {
                                immediateNum = (alg[i] - '0') * 10 + (alg[i + 1] - '0');
                                if (immediateNum > 63)
                                {
                                    return false;
                                }
                                else
                                {
                                    i++;
                                    hexData += immediateNum + 0x40;
                                }
                            }
                        }
                    }

                    // 结束条目编写，写入字典，清零计数器，开始新的条目编写
                    if (ii == 5)
                    {
                        if (isStart)
                        {
                            if (isEnd)
                            {
                                hexData += 5;
                            }
                        }

                        if (isStart && !isEnd)
                        {
                            hexData += 1;
                        }

                        if (isEnd && !isStart)
                        {
                            hexData += 4;
                        }

                        // 对偶字节转换
                        byte[] mPrivateTemp = new byte[3];
                        mPrivateTemp[0] = (byte)hexData;
                        mPrivateTemp[1] = (byte)(hexData >> 8);
                        mPrivateTemp[2] = mPrivateTemp[0];
                        mPrivateTemp[0] = mPrivateTemp[1];
                        mPrivateTemp[1] = mPrivateTemp[2];
                        hexData = mPrivateTemp[1];
                        hexData <<= 8;
                        hexData += mPrivateTemp[0];


                        int status = Dongle_WriteArith(handle, offset, hexData);
                        if (0 != status)
                        {
                            return false;
                        }

                        location++;					// 下一个位置
                        hexData = 0;
                        offset = location + mStartAddr;
                        ii = 1;
                        isStart = false;
                    }
                    else
                    {
                        ii++;						// 当前位置加后移
                    }
                }
            }

            return true;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 算法（A寄存器,B寄存器,C寄存器,D寄存器) -> (A寄存器,B寄存器,C寄存器,D寄存器)
         * On entry:
         *	pHandle: encryption module HID
         *	Type: 0x03计算时使用模块计算，0x01直接参与计算；
         *	ModNumber:加密锁计算时选用的模块序号（计算规则使用第二个运算数时有效）	
         *	StartAddress:加密锁计算时选用的计算规则起始地址（计算规则使用第二个运算数时无效）
         *	pRegisterA：整数的高16位
         *	PRegisterB：整数的低16位
         *	PRegisterC：复制数的高16位
         *	PRegisterD：复制数的低16位
         * On exit:
         *	return: 0,no error; else, fail.
         */
        internal long Dongle_Compute(
            long handle,
            byte Type,
            byte ModNumber,
            byte Start,
            byte[] buffer8
        )
        {
            long status;
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];

            // 初始化命令
            dataBuf[0] = Type;
            dataBuf[1] = ModNumber;
            dataBuf[2] = Start;
            dataBuf[3] = buffer8[0];
            dataBuf[4] = buffer8[1];
            dataBuf[5] = buffer8[2];
            dataBuf[6] = buffer8[3];
            dataBuf[7] = buffer8[4];
            dataBuf[8] = buffer8[5];
            dataBuf[9] = buffer8[6];
            dataBuf[10] = buffer8[7];

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_COMPUTE,
                0,
                dataBuf,
                sourceBuf
            );

            // 返回用户通讯状态码
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                buffer8[0] = sourceBuf[5];
                buffer8[1] = sourceBuf[6];
                buffer8[2] = sourceBuf[7];
                buffer8[3] = sourceBuf[8];

                buffer8[4] = sourceBuf[9];
                buffer8[5] = sourceBuf[10];
                buffer8[6] = sourceBuf[11];
                buffer8[7] = sourceBuf[12];

                return 0;
            }
            return 0xD8;// KEY_ERR_DECREASEERROR
        }


        /*
         * Write calculation arithmetic
         * On entry:
         *	pHandle: encryption module HID
         *	pBuffer: arithmetic string
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Write_Arithmetic(
            long pHandle,
            ushort pStartAddress,
            char[] pBuffer
        )
        {

            // 参数合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pStartAddress < 0 || pStartAddress > 127)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 算法转换
            long result = CheckAlgValidate(pBuffer);
            if (result != 0)
            {
                return result;
            }
            if (!WriteAlg(pHandle, pStartAddress, pBuffer))
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }

            return 0;
        }

        /*
         * Calculate part one
         * On entry:
         *	pHandle: encryption module HID
         *	pStartAddress: calculate address
         *	pModule: module number
         *  pRegisterA: 
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Calculate1(
            long pHandle,
            long pStartAddress,
            long pModule,
            ref int pRegisterA,
            ref int pRegisterB,
            ref int pRegisterC,
            ref int pRegisterD
        )
        {
            byte Type,
                 ModNumber,
                 Start;
            long status;
            byte[] buffer8 = new byte[8];

            // 参数合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            Type = 0x01;
            ModNumber = (byte)(pModule);
            Start = (byte)pStartAddress;

            if (Start > 127)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (ModNumber > 127)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 数据转换
            buffer8[0] = (byte)(pRegisterA >> 8);
            buffer8[1] = (byte)pRegisterA;
            buffer8[2] = (byte)(pRegisterB >> 8);
            buffer8[3] = (byte)pRegisterB;

            buffer8[4] = (byte)(pRegisterC >> 8);
            buffer8[5] = (byte)pRegisterC;
            buffer8[6] = (byte)(pRegisterD >> 8);
            buffer8[7] = (byte)pRegisterD;

            status = Dongle_Compute(pHandle, Type, ModNumber, Start, buffer8);
            if (status != 0)
                return status;

            // 回写数据
            pRegisterA = buffer8[0];
            pRegisterA = pRegisterA << 8;
            pRegisterA = pRegisterA + buffer8[1];
            pRegisterB = buffer8[2];
            pRegisterB = pRegisterB << 8;
            pRegisterB = pRegisterB + buffer8[3];

            pRegisterC = buffer8[4];
            pRegisterC = pRegisterC << 8;
            pRegisterC = pRegisterC + buffer8[5];
            pRegisterD = buffer8[6];
            pRegisterD = pRegisterD << 8;
            pRegisterD = pRegisterD + buffer8[7];

            return 0;
        }

        /*
         * Calculate part two
         * On entry:
         *	pHandle: encryption module HID
         *	pStartAddress: calculate address
         *	pSeed: seed
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Calculate2(
            long pHandle,
            long pStartAddress,
            long pSeed,
            ref int pRegisterA,
            ref int pRegisterB,
            ref int pRegisterC,
            ref int pRegisterD
        )
        {
            byte Type,
                 ModNumber,
                 Start;
            long status;
            byte[] buffer8 = new byte[8];

            // 参数合法性检查
            Type = 0x02;
            ModNumber = 0;
            Start = (byte)pStartAddress;
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (Start > 127)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (ModNumber > 127)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 数据转换
            buffer8[0] = (byte)(pRegisterA >> 8);
            buffer8[1] = (byte)pRegisterA;
            buffer8[2] = (byte)(pRegisterB >> 8);
            buffer8[3] = (byte)pRegisterB;

            buffer8[4] = (byte)(pRegisterC >> 8);
            buffer8[5] = (byte)pRegisterC;
            buffer8[6] = (byte)(pRegisterD >> 8);
            buffer8[7] = (byte)pRegisterD;

            // Seed步骤
            if (Type == 0x02)
            {
                ushort Return1 = 0,
                       Return2 = 0,
                       Return3 = 0,
                       Return4 = 0;
                status = SolnoLor_Seed(pHandle, pSeed, ref Return1, ref Return2, ref Return3, ref Return4);
                if (status != 0)
                {
                    return status;
                }
            }

            // 重新计算
            status = Dongle_Compute(pHandle, Type, ModNumber, Start, buffer8);
            if (0 != status)
            {
                return status;
            }

            // 回写数据
            pRegisterA = buffer8[0];
            pRegisterA = pRegisterA << 8;
            pRegisterA = pRegisterA + buffer8[1];
            pRegisterB = buffer8[2];
            pRegisterB = pRegisterB << 8;
            pRegisterB = pRegisterB + buffer8[3];

            pRegisterC = buffer8[4];
            pRegisterC = pRegisterC << 8;
            pRegisterC = pRegisterC + buffer8[5];
            pRegisterD = buffer8[6];
            pRegisterD = pRegisterD << 8;
            pRegisterD = pRegisterD + buffer8[7];

            return 0;
        }

        /*
         * Calculate part three
         * On entry:
         *	pHandle: encryption module HID
         *	pStartAddress: calculate address
         *	pModule: module number
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Calculate3(
            long pHandle,
            long pStartAddress,
            long pModule,
            ref int pRegisterA,
            ref int pRegisterB,
            ref int pRegisterC,
            ref int pRegisterD
        )
        {
            byte Type,
                 ModNumber,
                 Start;
            long status;
            byte[] buffer8 = new byte[8];

            // 参数合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            Type = 0x03;
            ModNumber = (byte)pModule;
            Start = (byte)pStartAddress;

            // 参数合法性检查续
            if (Start > 127)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (ModNumber > 127)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // 数据转换
            buffer8[0] = (byte)(pRegisterA >> 8);
            buffer8[1] = (byte)pRegisterA;
            buffer8[2] = (byte)(pRegisterB >> 8);
            buffer8[3] = (byte)pRegisterB;

            buffer8[4] = (byte)(pRegisterC >> 8);
            buffer8[5] = (byte)pRegisterC;
            buffer8[6] = (byte)(pRegisterD >> 8);
            buffer8[7] = (byte)pRegisterD;

            // HID通讯
            status = Dongle_Compute(pHandle, Type, ModNumber, Start, buffer8);
            if (0 != status)
            {
                return status;
            }

            // 回写数据
            pRegisterA = buffer8[0];
            pRegisterA = pRegisterA << 8;
            pRegisterA = pRegisterA + buffer8[1];
            pRegisterB = buffer8[2];
            pRegisterB = pRegisterB << 8;
            pRegisterB = pRegisterB + buffer8[3];

            pRegisterC = buffer8[4];
            pRegisterC = pRegisterC << 8;
            pRegisterC = pRegisterC + buffer8[5];
            pRegisterD = buffer8[6];
            pRegisterD = pRegisterD << 8;
            pRegisterD = pRegisterD + buffer8[7];

            return 0;
        }

        /*
         * create user passwords
         * On exit:
         *	pHandle: encryption module HID
         *  Seed1:	     random Seed1
         *	pPassword1:	 pointer to return new password pPassword1
         *	pPassword2:  pointer to return new password pPassword2
         *	pPassword3:  pointer to return new password pPassword3
         *	pPassword4:	 pointer to return new password pPassword4
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Generate_New_Password(
            long pHandle,
            long pSeed1,
            ref ushort pPassword1,
            ref ushort pPassword2,
            ref ushort pPassword3,
            ref ushort pPassword4
        )
        {
            byte[] buffer25 = new byte[25];
            byte[] buffer24 = new byte[24];
            byte[] buffer16 = new byte[16];
            byte[] buffer8 = new byte[8];
            byte[] buffer32 = new byte[32];
            byte[] Seed = new byte[4];

            int i = 0;
            int j = 0;

            // 参数检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 字节拷贝
            Seed[0] = (byte)pSeed1;
            Seed[1] = (byte)(pSeed1 >> 8);
            Seed[2] = (byte)(pSeed1 >> 16);
            Seed[3] = (byte)(pSeed1 >> 24);

            // MD5运算
            long status;
            string tmpSeed;
            tmpSeed = Encoding.Default.GetString(Seed);
            System.Security.Cryptography.MD5CryptoServiceProvider md5prov =
            new System.Security.Cryptography.MD5CryptoServiceProvider();

            // Generate Hash of an input stream (bytes) and convert Hash (bytes) into string
            string Result;
            Result = BitConverter.ToString(md5prov.ComputeHash(Encoding.ASCII.GetBytes(tmpSeed)));
            md5prov.Clear();

            // Replace the hyphen (-) with an empty string
            Result = Result.Replace("-", "");
            buffer32 = Encoding.Default.GetBytes(Result);
            for (i = 0; i < 32; i++)
            {
                buffer32[i] -= 0x30;
                if (buffer32[i] >= 0x0A)
                {
                    buffer32[i] -= 0x07;
                }
            }

            // 转换ss
            for (i = 0; i < 16; i++)
            {
                buffer16[i] = (byte)((buffer32[2 * i]) * 16 + buffer32[2 * i + 1]);
            }

            // 转换ll
            byte[] llBuffer = new byte[36];
            for (j = 0; j < 16; j++)
            {
                llBuffer[j * 2] = buffer16[j];
            }
            for (j = 0; j < 16; j++)
            {
                buffer8[j % 8] ^= buffer16[j];
            }

            // 转换BB
            buffer25[0] = 0x44;
            buffer25[1] = 0x8A;
            buffer25[2] = 0x6B;
            for (i = 0; i < 8; i++)
            {
                buffer25[i + 3] = buffer8[i];
            }

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_SETUSERPSRD,
                0,
                buffer25,
                buffer24
            );
            status = GetStatusCode(buffer24[0]);
            if (0 == status)
            {
                pPassword1 = buffer8[1];
                pPassword1 = (ushort)(pPassword1 << 8);
                pPassword1 = (ushort)(pPassword1 + buffer8[0]);
                pPassword2 = buffer8[3];
                pPassword2 = (ushort)(pPassword2 << 8);
                pPassword2 = (ushort)(pPassword2 + buffer8[2]);
                pPassword3 = buffer8[5];
                pPassword3 = (ushort)(pPassword3 << 8);
                pPassword3 = (ushort)(pPassword3 + buffer8[4]);
                pPassword4 = buffer8[7];
                pPassword4 = (ushort)(pPassword4 << 8);
                pPassword4 = (ushort)(pPassword4 + buffer8[6]);
                return 0;
            }

            return status;
        }

        /*
         * create 16-byte encryption key
        * On entry:
        *	pHandle: 加密锁HID
        *	KeyNumber: 在该加密锁内产生密钥的序号
        * On exit:
        *	return: 0,没发生错误;其他,操作出错.
        */
        public long SolnoLor_Generate_Key(
            long pHandle,
            long pKeyNumber
        )
        {
            byte[] buffer25 = new byte[25];
            byte[] buffer24 = new byte[24];
            long status;
            byte[] buffer16 = new byte[16];

            int i = 0;

            // 参数检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pKeyNumber < 1 || pKeyNumber > 3)
            {
                return 0xE0;// KEY_ERR_KEYINDEX
            }


            // 产生随机数
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng =
                new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(buffer16);
            }

            // 初始化命令
            buffer25[0] = (byte)pKeyNumber;
            buffer25[1] = 0x2B;
            buffer25[2] = 0x3D;
            for (i = 0; i < 16; i++)
            {
                buffer25[i + 3] = buffer16[i];
            }

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                pHandle,
                enmAppCommand.Dongle_AGENTBURN,
                0,
                buffer25,
                buffer24
            );
            for (i = 0; i < 16; i++) { buffer16[i] = 0; }
            status = GetStatusCode(buffer24[0]);
            if (0 == status)
            {
                return 0;
            }
            return status;
        }

        /*
         * create 16-byte encryption key by specified four seeds
         * On entry:
         *	pHandle: encryption module HID
         *  KeyNumber: 在该加密锁内产生密钥的序号
         *  Seed1:	     random Seed1
         *  Seed2:	     random Seed2
         *  Seed3:	     random Seed3
         *  Seed4:	     random Seed4
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Generate_Key_Via_Seed(
            long handle,
            long pKeyNumber,
            long pSeed1,
            long pSeed2,
            long pSeed3,
            long pSeed4
        )
        {
            byte[] buffer25 = new byte[25];
            byte[] buffer24 = new byte[24];
            long status;

            // 参数检查
            if (0 == handle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pKeyNumber < 1 || pKeyNumber > 3)
            {
                return 0xE0;// KEY_ERR_KEYINDEX
            }

            // 初始化命令
            buffer25[0] = (byte)pKeyNumber;
            buffer25[1] = 0x2B;
            buffer25[2] = 0x3D;
            buffer25[3] = (byte)pSeed1;
            buffer25[4] = (byte)(pSeed1 >> 8);
            buffer25[5] = (byte)(pSeed1 >> 16);
            buffer25[6] = (byte)(pSeed1 >> 24);

            buffer25[7] = (byte)pSeed2;
            buffer25[8] = (byte)(pSeed2 >> 8);
            buffer25[9] = (byte)(pSeed2 >> 16);
            buffer25[10] = (byte)(pSeed2 >> 24);
            buffer25[11] = (byte)pSeed3;
            buffer25[12] = (byte)(pSeed3 >> 8);
            buffer25[13] = (byte)(pSeed3 >> 16);
            buffer25[14] = (byte)(pSeed3 >> 24);

            buffer25[15] = (byte)pSeed4;
            buffer25[16] = (byte)(pSeed4 >> 8);
            buffer25[17] = (byte)(pSeed4 >> 16);
            buffer25[18] = (byte)(pSeed4 >> 24);

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_AGENTBURN,
                0,
                buffer25,
                buffer24
            );
            status = GetStatusCode(buffer24[0]);
            if (0 == status)
            {
                return 0;
            }
            return status;
        }

        /*
         * Encryption or decryption single data by TEA
         * On entry:
         *	pHandle: encryption module HID
         *	KeyNumber: 在该加密锁内产生密钥的序号
         *	EnDe: 加密解密标志（1：加密 2：解密）
         *	pBuffer：数据缓冲区数组
         * On exit:
         *	return: 0,no error; else, fail.
         */
        internal long EPS_TEA_EnDe(
            long handle,
            byte mode,
            byte keyNumber,
            byte[] buffer8
        )
        {
            byte[] buffer25 = new byte[25];
            byte[] buffer24 = new byte[24];
            long status;
            int i = 0;

            // 初始化命令
            buffer25[0] = mode;
            buffer25[1] = keyNumber;

            // 填充
            for (i = 0; i < 8; i++)
            {
                buffer25[i + 3] = buffer8[i];
            }

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.EPS_TEA_ENDE,
                0,
                buffer25,
                buffer24
            );
            status = GetStatusCode(buffer24[0]);
            if (0 == status)
            {
                for (i = 0; i < 8; i++)
                {
                    buffer8[i] = buffer24[i + 5];
                }

                return 0;
            }
            return status;
        }

        /*
         * encrypt using TEA
         * On entry:
         *	pHandle: encryption module HID
         *	BufferLength: 数据长度
         *	KeyNumber: 加密密钥
         *	pBuffer: 数据缓冲区
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Encrypt(
            long pHandle,
            long pBufferLength,
            long pKeyNumber,
            byte[] pBuffer
        )
        {
            long times;
            byte mKeyNumber;
            times = (pBufferLength + 8 - 1) / 8;

            byte mode = 1;
            mKeyNumber = (byte)(pKeyNumber);
            byte[] sData = new byte[8];

            // 参数合法检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pBufferLength % 8 != 0)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (mKeyNumber < 1 || mKeyNumber > 3)
            {
                return 0xE0;// KEY_ERR_KEYINDEX
            }

            // 加密操作
            {
                long status;
                int i, j;
                for (j = 0; j < times; j++)
                {
                    for (i = 0; i < 8; i++)
                    {
                        sData[i] = pBuffer[j * 8 + i];
                    }
                    status = EPS_TEA_EnDe(pHandle, mode, mKeyNumber, sData);
                    if (0 != status)
                    {
                        return 0xE4;// KEY_ERR_ENCRYPT
                    }
                    for (i = 0; i < 8; i++)
                    {
                        pBuffer[j * 8 + i] = sData[i];
                    }
                }
            }

            // 返回
            return 0;
        }


        /*
        * decrypt using TEA
        * On entry:
        *	pHandle: encryption module HID
        *	BufferLength: 数据长度
        *	KeyNumber: 加密密钥
        *	pBuffer: 数据缓冲区
        * On exit:
        *	return: 0,no error; else, fail.
        */
        public long SolnoLor_Decrypt(
            long pHandle,
            long pBufferLength,
            long pKeyNumber,
            byte[] pBuffer
        )
        {
            long times;
            byte mKeyNumber;
            times = (pBufferLength + 8 - 1) / 8;

            byte mode = 2;
            mKeyNumber = (byte)(pKeyNumber);

            // 合法性检查
            byte[] sData = new byte[8];
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pBufferLength % 8 != 0)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }
            if (mKeyNumber < 1 || mKeyNumber > 3)
            {
                return 0xE0;// KEY_ERR_KEYINDEX
            }

            // 解密步骤
            {
                long status;
                int i, j;
                for (j = 0; j < times; j++)
                {
                    for (i = 0; i < 8; i++)
                    {
                        sData[i] = pBuffer[j * 8 + i];
                    }
                    status = EPS_TEA_EnDe(pHandle, mode, mKeyNumber, sData);
                    if (0 != status)
                    {
                        return 0xE4;
                    }
                    for (i = 0; i < 8; i++)
                    {
                        pBuffer[j * 8 + i] = sData[i];
                    }
                }
            }

            // 返回
            return 0;
        }

        /*
         * PC MD5
         * On entry:
         *	pHandle: encryption module HID
         * On entry:
         *	BufferLength:  数据长度
         *	pBuffer: 数据缓冲区
         * On exit:
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_MD5(
            long pHandle,
            long pBufferLength,
            char[] pBuffer
        )
        {
            byte[] HashBuffer = new byte[32];
            int i = 0;

            // 参数合法检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pBufferLength < 0 || pBufferLength > pBuffer.Length || pBuffer.Length < 16)
            {
                return 0xCC;// KEY_ERR_INVALIDINPUT
            }

            // MD5转换
            System.Security.Cryptography.MD5CryptoServiceProvider md5prov =
            new System.Security.Cryptography.MD5CryptoServiceProvider();

            // Generate Hash of an input stream (bytes) and convert Hash (bytes) into string
            string Result;
            Result = BitConverter.ToString(md5prov.ComputeHash(Encoding.ASCII.GetBytes(pBuffer, 0, (int)pBufferLength)));
            md5prov.Clear();

            // Replace the hyphen (-) with an empty string
            Result = Result.Replace("-", "");
            HashBuffer = Encoding.Default.GetBytes(Result);

            // 十六进制转换
            for (i = 0; i < 32; i++)
            {
                HashBuffer[i] -= 0x30;
                if (HashBuffer[i] >= 0x0A)
                {
                    HashBuffer[i] -= 0x07;
                }
            }
            for (i = 0; i < 16; i++)
            {
                pBuffer[i] = (char)(HashBuffer[2 * i] * 16 + HashBuffer[2 * i + 1]);
            }
            return 0;
        }


        /*
        * write update tag
        * On entry:
        *	pHandle:          encryption module HID
        *	pUpdateTag:	Update Tag
        * On exit:
        *	return: 0,no error; else, fail.
        */
        public long SolnoLor_Write_UpdateTag(
            long pHandle,
            long pUpdateTag
        )
        {
            byte[] pData = new byte[16];
            long status;
            byte Type = 0x10;
            int Address = 0x1E0;

            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            status = Dongle_ReadData(pHandle, Type, Address, pData);
            if (0 != status)
            {
                return 0xE3;// KEY_ERR_WRITEUPDATETAG
            }

            pData[0] = (byte)pUpdateTag;
            pData[1] = (byte)(pUpdateTag >> 8);
            pData[2] = (byte)(pUpdateTag >> 16);
            pData[3] = (byte)(pUpdateTag >> 24);

            status = Dongle_WriteData(pHandle, Type, Address, pData);
            if (0 != status)
            {
                return 0xE3;// KEY_ERR_WRITEUPDATETAG
            }

            return 0;
        }

        /*
         * read update tag
         * On entry:
         * *	pHandle: encryption module HID
         * On exit:
         *	pUpdateTag: pointer to return updata tag value
         *	return: 0,no error; else, fail.
         */
        public long SolnoLor_Read_UpdateTag(
            long pHandle,
            ref long pUpdateTag
        )
        {
            byte[] pData = new byte[16];
            long status;
            byte Type = 0x10;
            int Address = 0x1E0;

            pUpdateTag = 0;
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            status = Dongle_ReadData(pHandle, Type, Address, pData);
            if (0 != status)
            {
                return 0xE2;// KEY_ERR_READUPDATETAG
            }

            pUpdateTag = pData[3];
            pUpdateTag = pUpdateTag << 8; pUpdateTag = pUpdateTag + pData[2];
            pUpdateTag = pUpdateTag << 8; pUpdateTag = pUpdateTag + pData[1];
            pUpdateTag = pUpdateTag << 8; pUpdateTag = pUpdateTag + pData[0];

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置当前时间
         * On entry:
         *	handle:        加密锁HID
         *	buffer7:       设置时间数组
         * On exit:
         *	return:       0,没发生错误;其他,操作出错.
         */
        internal long Dongle_Set_Time(
            long handle,
            byte[] buffer7
        )
        {
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];
            long status;
            int i = 0;

            // 初始化命令
            for (i = 0; i < 7; i++)
            {
                dataBuf[i + 3] = buffer7[i];
            }

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_SetTime,
                0,
                dataBuf,
                sourceBuf
            );
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                return 0;
            }

            return status;
        }


        /*
         * 加密狗应用第三方Dll接口函数
         * 读取当前时间
         * On entry:
         *	handle:        加密锁HID
         * On exit:
         *	buffer7:       读取时间数组
         *	return:       0,没发生错误;其他,操作出错.
         */
        internal long Dongle_Get_Time(
            long handle,
            byte[] buffer7
        )
        {
            byte[] dataBuf = new byte[25];
            byte[] sourceBuf = new byte[24];
            long status;
            int i = 0;

            // HID通讯
            status = commLayer.Protocol_SecExchange(
                handle,
                enmAppCommand.Dongle_GetTime,
                0,
                dataBuf,
                sourceBuf
            );
            status = GetStatusCode(sourceBuf[0]);
            if (0 == status)
            {
                for (i = 0; i < 7; i++)
                {
                    buffer7[i] = sourceBuf[i + 5];
                }
                return 0;
            }

            return status;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置加密锁当前时间（安全） 
         * On entry:
         *	handle:        加密锁HID
         *	mYear:         年设置值
         *	mMonth:        月设置值
         *	mDay:          日设置值
         *	mHour:         时设置值
         *	mMinute:       分设置值
         *	mSecond:       秒设置值
         * On exit:
         *	return: 0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Set_Time(
            long pHandle,
            long pYear,
            long pMonth,
            ushort pDay,
            ushort pHour,
            ushort pMinute,
            ushort pSecond
        )
        {
            byte[] BufTime = new byte[7];
            long status;

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (pYear == 0)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }
            if (pMonth == 0)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }
            if (pDay == 0)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }
            if (pHour > 23)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }
            if (pMinute > 59)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }
            if (pSecond > 59)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }

            // 格式转换
            BufTime[0] = (byte)(pYear);
            BufTime[1] = (byte)(pMonth);
            BufTime[2] = (byte)(pDay);
            BufTime[3] = 0x00;
            BufTime[4] = (byte)(pHour);
            BufTime[5] = (byte)(pMinute);
            BufTime[6] = (byte)(pSecond);

            // HID通讯
            status = Dongle_Set_Time(pHandle, BufTime);
            if (0 != status)
            {
                return 0xE7;// KEY_ERR_WRITETIME
            }

            // 重新读取
            status = Dongle_Get_Time(pHandle, BufTime);
            if (0 != status)
            {
                return 0xE6;// KEY_ERR_READTIME
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置加密锁当前时间（当前PC时间）
         * On entry:
         *	handle:        加密锁HID
         * On exit:
         *	return: 0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Set_Time_Now(
            long pHandle
        )
        {
            byte[] BufTime = new byte[7];
            long status;

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 获取系统时间
            DateTime nt = DateTime.Now;
            BufTime[0] = (byte)(nt.Year - 2000);
            BufTime[1] = (byte)(nt.Month);
            BufTime[2] = (byte)(nt.Day);
            BufTime[3] = 0x00;
            BufTime[4] = (byte)(nt.Hour);
            BufTime[5] = (byte)(nt.Minute);
            BufTime[6] = (byte)(nt.Second);

            // HID通讯
            status = Dongle_Set_Time(pHandle, BufTime);
            if (0 != status)
            {
                return 0xE7;// KEY_ERR_WRITETIME
            }

            // 重新读取
            status = Dongle_Get_Time(pHandle, BufTime);
            if (0 != status)
            {
                return 0xE6;// KEY_ERR_READTIME
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 读取加密锁当前时间（安全的） 
         * On entry:
         *	pHandle:       加密锁HID
         *	pYear:         年
         *	pMonth:        月
         *	pDay:          日
         *	pHour:         时
         *	pMinute:       分
         *	pSecond:       秒
         * On exit:
         *	return:       0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Get_Time(
            long pHandle,
            ref long pYear,
            ref long pMonth,
            ref ushort pDay,
            ref ushort pHour,
            ref ushort pMinute,
            ref ushort pSecond
        )
        {
            byte[] BufTime = new byte[7];
            long status;

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // HID通讯
            status = Dongle_Get_Time(pHandle, BufTime);
            if (0 != status)
            {
                return 0xE6;// KEY_ERR_READTIME
            }

            // 格式转换
            pYear = BufTime[0];
            pMonth = BufTime[1];
            pDay = BufTime[2];
            pHour = BufTime[4];
            pMinute = BufTime[5];
            pSecond = BufTime[6];

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 清除时间（年月日）模块中的数据
         * On entry:
         *	pHandle:       加密锁HID
         *	pModule:       时间（年月日）模块号
         * On exit:
         *	return:       0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Erase_Time_Module(
            long pHandle,
            long pModule
        )
        {
            // 参数定义
            byte[] dataArray = new byte[16];
            byte mModule = (byte)(pModule);

            // 参数合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (mModule >= 32)
            {
                return 0xA0104;// KEY_ERR_PARAMERR
            }

            // 擦除操作
            long status;
            status = Dongle_WriteData(pHandle, 0x0F, 16 * mModule, dataArray);
            if (status != 0)
            {
                return 0xE8;
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 此函数给常用宏函数提供接口。
         * 要完成的操作都在此函数中调用子函数完成。
         * On entry:
         *	handle:        加密锁HID
         * On exit:
         *	return:       0,没发生错误;其他,操作出错.
         */
        internal long Macro_Set_Time_Module(
            long handle,
            int index,
            int Type,
            int days,
            int hours,
            byte[] buf4
        )
        {
            byte[] buffer16 = new byte[16];
            long status = Dongle_ReadData(handle, 0x0F, 16 * index, buffer16);
            if (0 != status)
            {
                return status;
            }

            byte[] dataBuf;
            DateTime nt;
            switch (Type)
            {
                case 0:
                    nt = DateTime.Now;
                    buffer16[0] = (byte)(nt.Year - 2000);
                    buffer16[1] = (byte)(nt.Month);
                    buffer16[2] = (byte)(nt.Day);
                    buffer16[3] = (byte)(nt.Hour);
                    break;

                case 1:
                    buffer16[0] = buf4[0];
                    buffer16[1] = buf4[1];
                    buffer16[2] = buf4[2];
                    buffer16[3] = buf4[3];
                    break;

                case 2:
                    buffer16[4] = 0x00;
                    buffer16[8] = buf4[0];
                    buffer16[9] = buf4[1];
                    buffer16[10] = buf4[2];
                    buffer16[11] = buf4[3];
                    break;

                case 3:
                    buffer16[4] = 0xAA;
                    status = days * 24 + hours;
                    buffer16[8] = (byte)(status);
                    buffer16[9] = (byte)(status >> 8);
                    buffer16[10] = (byte)(status >> 16);
                    buffer16[11] = (byte)(status >> 24);
                    break;

                default:
                    if (Type == 0xFF)
                    {
                        dataBuf = new byte[7];
                        Dongle_Get_Time(handle, dataBuf);
                        buffer16[0] = dataBuf[0];
                        buffer16[1] = dataBuf[1];
                        buffer16[2] = dataBuf[2];
                        buffer16[3] = dataBuf[4];
                    }
                    break;
            }

            // 数据区写入数据
            status = Dongle_WriteData(handle, 0x0F, 16 * index, buffer16);
            return status;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 此函数算出起始时间+相对于此时间的小时数+相对于这个时间的天数
         * 得出的时刻在年月日时四个字节的位置。
         * On entry:
         *	buf_s:             起始时间
         *	buf_e：            最终的时间
         *	hours：            相对于此时间的小时数
         *	day：              相对于这个时间的天数
         * On exit:
         *	buf_e:             结束时间	
         *	return:
         */
        internal void IncTime(
            byte[] buf_s,
            byte[] buf_e,
            long hours,
            long day
        )
        {
            long endDay;
            //时
            buf_e[3] = (byte)((buf_s[3] + hours + (day * 24)) % 24);

            //日
            endDay = (buf_s[3] + hours + (day * 24)) / 24 + buf_s[2];
            buf_e[1] = buf_s[1];
            buf_e[0] = buf_s[0];

            // carry the days into month and year by each month's real length; none without a start (month 0)
            while (buf_e[1] >= 1 && buf_e[1] <= 12
                && endDay > DateTime.DaysInMonth(2000 + buf_e[0], buf_e[1]))
            {
                endDay -= DateTime.DaysInMonth(2000 + buf_e[0], buf_e[1]);
                buf_e[1] = (byte)(buf_e[1] % 12 + 1);
                buf_e[0] += (byte)(buf_e[1] == 1 ? 1 : 0);
            }
            buf_e[2] = (byte)endDay;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 此函数算出前两个参数时间相隔多少天+多少小时。得到的数据放到后面两个参数中。
         * On entry:
         *	left:              左时间
         *	right：            右时间     
         *	dd:                相隔的天数
         *	hh:		相隔的小时
         * On exit:
         *	return:
         */
        void SubTime(
            byte[] left,
            byte[] right,
            ref long dd,
            ref ushort hh
        )
        {
            dd = 0;
            hh = 0;

            int[] mLeftTime = new int[4];
            int[] mRightTime = new int[4];

            for (int ii = 0; ii < 4; ii++)
            {
                mLeftTime[ii] = left[ii];
                mRightTime[ii] = right[ii];
            }

            mLeftTime[0] = 2000 + mLeftTime[0];
            string tmpLeft = mLeftTime[0].ToString();
            tmpLeft += "/"; tmpLeft += mLeftTime[1].ToString();
            tmpLeft += "/"; tmpLeft += mLeftTime[2].ToString();
            tmpLeft += " "; tmpLeft += mLeftTime[3].ToString();
            tmpLeft += ":0:0";

            mRightTime[0] = 2000 + mRightTime[0];
            string tmpRight = mRightTime[0].ToString();
            tmpRight += "/"; tmpRight += mRightTime[1].ToString();
            tmpRight += "/"; tmpRight += mRightTime[2].ToString();
            tmpRight += " "; tmpRight += mRightTime[3].ToString();
            tmpRight += ":0:0";

            DateTime cLeft = DateTime.Parse(tmpLeft);
            DateTime cRight = DateTime.Parse(tmpRight);

            TimeSpan my = cLeft.Subtract(cRight);
            dd = my.Days;
            hh = (ushort)(my.Hours);
        }



        /*
         * 加密狗应用第三方Dll接口函数
         * 用开始时间和结束时间与当前时间比较。比较之前会进行格式
         * Type用来判断传递那种类型的时间进来比较
         * 转换，也就是把时间的年和天加起来，统一到一个单位上。
         * On entry:
         *	handle：           加密锁HID
         *	index:             时间模块号
         * On exit:
         *	ret:		时间模块使用标识
         *	dd:		剩余天数
         *	hh:		剩余小时数
         *	return:
         */
        internal long Macro_Compare_Time_Module(
            long handle,
            int index,
            int Type,
            byte[] buf4,
            ref long ret,
            ref long dd,
            ref ushort hh
        )
        {
            byte[] mBufTimeLeft = new byte[4];
            byte[] mBufTimeRight = new byte[4];
            byte[] mBufTimeCurRight = new byte[5];
            byte[] buffer16 = new byte[16];
            byte Cur;
            long status;

            switch (Type)
            {
                // 本地输入时间模式
                case 0:
                    mBufTimeCurRight[0] =
                        buf4[0];
                    mBufTimeCurRight[1] =
                        buf4[1];
                    mBufTimeCurRight[2] =
                        buf4[2];
                    mBufTimeCurRight[3] =
                        buf4[3];
                    break;

                // 加密锁时间模式
                case 1:
                    status = Dongle_Get_Time(handle, buffer16);
                    if (0 != status)
                    {
                        return status;
                    }

                    mBufTimeCurRight[0] = buffer16[0];
                    mBufTimeCurRight[1] = buffer16[1];
                    mBufTimeCurRight[2] = buffer16[2];
                    mBufTimeCurRight[3] = buffer16[4];
                    break;

                // 系统时间模式
                case 2:
                    DateTime nt = DateTime.Now;
                    mBufTimeCurRight[0] = (byte)(nt.Year - 2000);
                    mBufTimeCurRight[1] = (byte)(nt.Month);
                    mBufTimeCurRight[2] = (byte)(nt.Day);
                    mBufTimeCurRight[3] = (byte)(nt.Hour);
                    mBufTimeCurRight[4] = (byte)(nt.Hour);
                    break;
            }

            // 数据区读取
            status = Dongle_ReadData(handle, 0x0F, 16 * index, buffer16);
            if (0 != status)
            {
                return status;
            }

            // 赋值
            mBufTimeLeft[0] = buffer16[0];
            mBufTimeLeft[1] = buffer16[1];
            mBufTimeLeft[2] = buffer16[2];
            mBufTimeLeft[3] = buffer16[3];

            mBufTimeRight[0] = buffer16[8];
            mBufTimeRight[1] = buffer16[9];
            mBufTimeRight[2] = buffer16[10];
            mBufTimeRight[3] = buffer16[11];

            // 4位的特殊判断操作
            if (buffer16[4] == 0xAA)
            {
                status = mBufTimeRight[3];
                status <<= 8; status += mBufTimeRight[2];
                status <<= 8; status += mBufTimeRight[1];
                status <<= 8; status += mBufTimeRight[0];

                IncTime(mBufTimeLeft, mBufTimeRight, status, 0);
            }

            for (Cur = 0; Cur < 4; Cur++)
            {
                if (mBufTimeCurRight[Cur] < mBufTimeLeft[Cur])
                {
                    if (ret != 0)
                    {
                        ret = 0xE9;
                    }

                    dd = 0;
                    hh = 0;
                    return 0xE9;
                }
                if (mBufTimeCurRight[Cur] > mBufTimeLeft[Cur])
                {
                    break;
                }
            }

            for (Cur = 0; Cur < 4; Cur++)
            {
                if (mBufTimeCurRight[Cur] > mBufTimeRight[Cur])
                {
                    if (ret != 0)
                    {
                        ret = 0xEB;
                    }

                    dd = 0;
                    hh = 0;
                    return 0xEB;
                }
                if (mBufTimeCurRight[Cur] < mBufTimeRight[Cur])
                {
                    break;
                }
            }

            if (ret != 0)
            {
                ret = 0;
            }

            // 获取剩余时间
            SubTime(mBufTimeRight, mBufTimeCurRight, ref dd, ref hh);

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置时间（年月日）模块的起始日期。年月日代通过参数传递进来
         * 此函数设置的时间相当于格林威治时间。
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         *	pYear:          年设置值
         *	pMonth:         月设置值
         *	pDay:           日设置值
         *	pHour：         时设置值
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Set_Time_Module_Start_Time(
            long pHandle,
            long pModule,
            ushort pYear,
            ushort pMonth,
            ushort pDay,
            ushort pHour
        )
        {
            byte[] buffer16 = new byte[16];
            byte[] BufTime = new byte[4];
            byte mModule = (byte)(pModule);
            long status,
                 PPUser = 1;

            // 填充
            BufTime[0] = (byte)(pYear);
            BufTime[1] = (byte)(pMonth);
            BufTime[2] = (byte)(pDay);
            BufTime[3] = (byte)(pHour);

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (mModule >= 32)
            {
                return 0xA0104;// KEY_ERR_PARAMERR
            }

            // 读取数据
            status = Dongle_ReadData(pHandle, 0x0F, 16 * mModule, buffer16);
            if (0 != status)
            {
                return 0xE8;
            }

            // 状态判断
            if (PPUser != 0)
            {
                if (buffer16[0] != 0x00)
                {
                    return 0xCD;// KEY_ERR_TIME_MODULE_MODIFY
                }
                else
                {
                    Dongle_PPUser(pHandle, 0x03);
                }
            }

            // 传输数据
            status = Macro_Set_Time_Module(pHandle, mModule, 1, 0, 0, BufTime);
            if (PPUser != 0)
            {
                Dongle_PPUser(pHandle, 0x00);
            }
            if (0 != status)
            {
                return 0xE8;
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置时间（年月日）模块的起始日期为当前EPS的时间。 
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Set_Time_Module_Start_Time_Now(
            long pHandle,
            long pModule
        )
        {
            //参数定义
            byte[] buffer16 = new byte[16];
            byte[] BufTime = new byte[4];
            byte mModule = (byte)(pModule);
            long status,
                 PPUser = 1;

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }
            if (mModule >= 32)
            {
                return 0xA0104; // KEY_ERR_PARAMERR
            }

            // 读取数据
            status = Dongle_ReadData(pHandle, 0x0F, 16 * mModule, buffer16);
            if (0 != status)
            {
                return 0xE8;
            }

            // 状态赋值
            if (PPUser != 0)
            {
                if (buffer16[0] != 0x00)
                {
                    return 0xCD;// KEY_ERR_TIME_MODULE_MODIFY
                }
                Dongle_PPUser(pHandle, 0x03);
            }

            // 开始设置
            status = Macro_Set_Time_Module(pHandle, mModule, 0xFF, 0, 0, BufTime);
            if (PPUser != 0)
            {
                Dongle_PPUser(pHandle, 0x00);
            }
            if (0 != status)
            {
                return 0xE8;
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置时间（年月日）模块的起始日期(PC时间)
         * 此函数设置的是系统时间。
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Set_Time_Module_Start_Time_Now_PC(
            long pHandle,
            long pModule
        )
        {
            // 参数定义
            byte[] buffer16 = new byte[16];
            byte[] BufTime = new byte[4];
            byte mModule = (byte)(pModule);
            long PPUser = 1,
                 status;

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102; // KEY_ERR_INVALID
            }

            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC; // KEY_ERR_LOCK
            }

            if (mModule >= 32)
            {
                return 0xA0104; // KEY_ERR_PARAMERR
            }

            // HID读取
            status =
                Dongle_ReadData(pHandle, 0x0F, 16 * mModule, buffer16);
            if (0 != status)
            {
                return 0xE8;
            }

            // 状态赋值
            if (PPUser != 0)
            {
                if (buffer16[0] != 0x00)
                {
                    return 0xCD; // KEY_ERR_TIME_MODULE_MODIFY
                }
                Dongle_PPUser(pHandle, 0x03);
            }

            // 设置
            status =
                Macro_Set_Time_Module(pHandle, mModule, 0x00, 0, 0, BufTime);
            if (PPUser != 0)
            {
                Dongle_PPUser(pHandle, 0x00);
            }
            if (0 != status)
            {
                return 0xE8;
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置时间（年月日）模块的结束日期。年月日代通过参数传递进来
         * 此函数设置的时间相当于格林威治时间。
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         *	pYear:          年设置值
         *	pMonth:         月设置值
         *	pDay:           日设置值
         *	pHour：         时设置值
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Set_Time_Module_End_Time(
            long pHandle,
            long pModule,
            ushort pYear,
            ushort pMonth,
            ushort pDay,
            ushort pHour
        )
        {
            //参数定义
            byte[] BufTime = new byte[4];
            byte mModule = (byte)(pModule);

            //填充日期
            BufTime[0] = (byte)(pYear);
            BufTime[1] = (byte)(pMonth);
            BufTime[2] = (byte)(pDay);
            BufTime[3] = (byte)(pHour);

            //检查合法性
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC; // KEY_ERR_LOCK
            }

            //进入设置阶段
            long status;
            status = Macro_Set_Time_Module(pHandle, mModule, 2, 0, 0, BufTime);
            if (status != 0)
            {
                return 0xE8;
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 设置时间（年月日）模块的使用期限
         * 此函数设置的时间相当于格林威治时间。
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         *	pDays:          天数
         *	pHours：        小时数
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Set_Time_Module_Duration(
            long pHandle,
            long pModule,
            long pDays,
            ushort pHours
        )
        {
            // 定义参数
            byte[] buffer16 = new byte[16];
            byte mModule = (byte)(pModule);

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 设置数据
            long status;
            status = Macro_Set_Time_Module(pHandle, mModule, 3, (int)pDays, pHours, buffer16);
            if (status != 0)
            {
                return 0xE8;
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 查询时间（年月日）模块当前时间，是在用了起始和结束时间的情况下查询。
         * 比较的是安全时间和两个模块内部的时间，如果在规定在使用时间之前则返回
         * KEY_ERR_TIME_MODULE_NOT_STARTED
         * 如果在使用时间之后则返回 KEY_ERR_TIME_MODULE_OUT_OF_DATE
         * 如果不在使用时间范围之列则返回 KEY_ERR_TIME_MODULE_EXPIRED
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         *	pYear:          年设置值
         *	pMonth:         月设置值
         *	pDay:           日设置值
         *	pHour：         时设置值
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Check_Time_Module(
            long pHandle,
            long pModule,
            ref long pRemainDays,
            ref ushort pYear,
            ushort pMonth,
            ushort pDay,
            ushort pHour
        )
        {
            // 参数定义
            byte[] BufTime = new byte[4];
            byte mModule = (byte)(pModule);
            long ret = 0;

            // 日期转换
            BufTime[0] = (byte)(pYear);
            BufTime[1] = (byte)(pMonth);
            BufTime[2] = (byte)(pDay);
            BufTime[3] = (byte)(pHour);

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 时间模块操作
            long status;
            status = Macro_Compare_Time_Module(pHandle, mModule, 0x00, BufTime, ref ret, ref pRemainDays, ref pYear);
            if (0 != status)
            {
                return status;
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 查询时间（年月日）模块当前时间（EPS时间），是在用了起始和结束时间的情况下查询。
         * 比较的是加密锁安全时间和模块内部的时间，如果在规定在使用时间之前则返回
         * 如果在使用时间之后则返回 
         * 如果不在使用时间范围之列则返回 KEY_ERR_TIME_MODULE_EXPIRED
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Check_Time_Module_Now(
            long pHandle,
            long pModule,
            ref long pRemainDays,
            ref ushort pRemainHours
        )
        {
            // 参数定义
            byte mModule = (byte)(pModule);
            byte[] BufTime = new byte[4];
            long ret = 0;

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 时间模块操作
            return Macro_Compare_Time_Module
            (
                pHandle,
                mModule,
                0x01,
                BufTime,
                ref ret,
                ref pRemainDays,
                ref pRemainHours
            );
        }


        /*
         * 加密狗应用第三方Dll接口函数
         * 查询时间（年月日）模块当前时间（PC时间），是在用了起始和结束时间的情况下查询。
         * 比较的是当前PC系统时间和模块内部的时间，如果在规定在使用时间之前则返回
         * 如果在使用时间之后则返回 
         * 如果不在使用时间范围之列则返回 KEY_ERR_TIME_MODULE_EXPIRED
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Check_Time_Module_Now_PC(
            long pHandle,
            long pModule,
            ref long pRemainDays,
            ref ushort pRemainHours
        )
        {
            // 参数定义
            byte mModule = (byte)(pModule);
            byte[] BufTime = new byte[4];
            long ret = 0;

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 时间模块操作
            return Macro_Compare_Time_Module
            (
                pHandle,
                mModule,
                0x02,
                BufTime,
                ref ret,
                ref pRemainDays,
                ref pRemainHours
            );
        }

        /*
         * 读取时间（年月日）模块的起始日期。
         * 此函数读取的时间相当于格林威治时间。 
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         *	pYear：         返回年的地址
         *	pMonth：        返回月的地址
         *	pDay：          返回日的地址
         *	pHour：         返回时的地址
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Get_Module_Start_Time(
            long pHandle,
            long pModule,
            ref ushort pYear,
            ref ushort pMonth,
            ref ushort pDay,
            ref ushort pHour
        )
        {
            // 参数定义
            byte[] buffer16 = new byte[16];
            byte mModule = (byte)(pModule);

            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 数据区读取
            long status;
            status = Dongle_ReadData(pHandle, 0x0F, 16 * mModule, buffer16);
            if (0 != status)
            {
                return 0xE6;// KEY_ERR_READTIME
            }

            // 格式转换
            pYear = buffer16[0];
            pMonth = buffer16[1];
            pDay = buffer16[2];
            pHour = buffer16[3];

            return 0;
        }


        /*
         * 读取时间（年月日）模块的结束时间。
         * 此函数读取的时间相当于格林威治时间。 
         * On entry:
         *	pHandle:        加密锁HID
         *	pModule         时间（年月日）模块号
         *	pYear：         返回年的地址
         *	pMonth：        返回月的地址
         *	pDay：          返回日的地址
         *	pHour：         返回时的地址
         * On exit:
         *	return:         0,没发生错误;其他,操作出错.
         */
        public long SolnoLor_Get_Module_End_Time(
            long pHandle,
            long pModule,
            ref ushort pYear,
            ref ushort pMonth,
            ref ushort pDay,
            ref ushort pHour
        )
        {
            // 合法性检查
            if (0 == pHandle)
            {
                return 0xA0102; // KEY_ERR_INVALID
            }

            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC; // KEY_ERR_LOCK
            }

            // 参数定义
            long status;
            byte[] buffer16 = new byte[16];
            byte mModule = (byte)(pModule);
            byte[] mBufTimeLeft = new byte[4];
            byte[] mBufTimeRight = new byte[4];

            // 数据区读取
            status = Dongle_ReadData(pHandle, 0x0F, 16 * mModule, buffer16);
            if (0 != status)
            {
                return status;
            }

            // 格式转换
            mBufTimeLeft[0] = buffer16[0];
            mBufTimeLeft[1] = buffer16[1];
            mBufTimeLeft[2] = buffer16[2];
            mBufTimeLeft[3] = buffer16[3];

            mBufTimeRight[0] = buffer16[8];
            mBufTimeRight[1] = buffer16[9];
            mBufTimeRight[2] = buffer16[10];
            mBufTimeRight[3] = buffer16[11];

            // 格式判断和转换
            if (buffer16[4] == 0xAA)
            {
                status = mBufTimeRight[3];
                status <<= 8; status += mBufTimeRight[2];
                status <<= 8; status += mBufTimeRight[1];
                status <<= 8; status += mBufTimeRight[0];

                IncTime(mBufTimeLeft, mBufTimeRight, status, 0);
                pYear = mBufTimeRight[0];
                pMonth = mBufTimeRight[1];
                pDay = mBufTimeRight[2];
                pHour = mBufTimeRight[3];
            }
            else
            {
                pYear = buffer16[8];
                pMonth = buffer16[9];
                pDay = buffer16[10];
                pHour = buffer16[11];
            }

            return 0;
        }

        /*
         * 加密狗应用第三方Dll接口函数
         * 查询加密锁的版本信息。 
         * On entry:
         *	pHandle：       加密锁HID
         * On exit:
         *	lp1:            为返回的版本地址
         *	return:
         */
        public long SolnoLor_Get_Version(
            long pHandle,
            ref long lp1
        )
        {
            //程序内置版本号
            lp1 = 0x00000848;
            return 0;
        }

        /*
         * 判断到底是培养加密锁还是时间加密锁
         * On entry:
         *	pHandle:       加密锁HID
         * On exit:
         *	type:          加密锁的结果:培养加密锁还是时间加密锁.
         *	return:
         */
        public long SolnoLor_Get_Type(
            long pHandle,
            ref long type
        )
        {
            // 合法性检查
            byte[] pbuffer16 = new byte[16];
            byte[] pbuffer7 = new byte[7];
            byte Type = 0x10;
            int address = 0x1E0;
            long cmpvalue;
            if (0 == pHandle)
            {
                return 0xA0102;// KEY_ERR_INVALID
            }
            if (1 == KeyDefinition.FLAG_LOCK)
            {
                return 0xEC;// KEY_ERR_LOCK
            }

            // 判断加密锁类型
            long status;
            status = Dongle_Get_Time(pHandle, pbuffer7);
            if (0 == status)
            {
                type = 0x0000065; //时间加密锁
                return 0;
            }

            // 数据读取
            status = Dongle_ReadData(pHandle, Type, address, pbuffer16);
            if (status != 0)
            {
                return 0xED;
            }

            // 读取尾部
            cmpvalue = pbuffer16[15];
            cmpvalue <<= 8; cmpvalue += pbuffer16[14];
            cmpvalue <<= 8; cmpvalue += pbuffer16[13];
            cmpvalue <<= 8; cmpvalue += pbuffer16[12];

            // 处理固化数据
            if (cmpvalue == 0x00000006)
            {
                type = 0x0000066; //EPS培养加密锁
                return 0;
            }

            type = 0x0000067; //带加密时钟的培养加密锁
            return 0;
        }
    }
}
