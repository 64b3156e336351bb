using System;
using Solnolor.Net.Definition;
using Solnolor.Net.HID;

namespace Solnolor.Net.Communication
{
    class CommunicationLayer
    {
        static HIDDeviceManager DeviceManager = new HIDDeviceManager();

        /*
         * find and open the dongles
         * On entry:
         *	vendorID:      USB vendor ID
         *	productID:     USB product ID
         *	reserved:      unused, 0
         * On exit:
         *	handles:       handles of the dongles found, 32 at most
         *	count:         number of dongles found
         *	return:        0,no error; else, no dongle found.
         */
        internal long Protocol_EnumDevices(
            int vendorID,
            int productID,
            long reserved,
            out long[] handles,
            ref long count
        )
        {
            handles = DeviceManager.OpenDevices(vendorID, productID, 32);
            count = handles.Length;
            if (0 == count)
            {
                return 0xC8;// KEY_ERR_FINDDONGLE
            }
            return 0;
        }

        /*
         * send one command and read its answer
         * On entry:
         *	handle:        HID handle
         *	command:       command to send
         *	reserved:      unused, 0
         *	dataBuf:       25 bytes of the command's data
         * On exit:
         *	sourceBuf:     24 bytes of the answer, the status in [0]
         *	return:        0,no error; else, fail.
         */
        internal long Protocol_SecExchange(
            long handle,
            enmAppCommand command,
            long reserved,
            byte[] dataBuf,
            byte[] sourceBuf
        )
        {
            long status;
            byte[] report = new byte[27];

            // report ID 0, command, data
            report[1] = (byte)command;
            Array.Copy(dataBuf, 0, report, 2, 25);

            status = DeviceManager.WriteReport(handle, report);
            if (0 != status)
            {
                return status;
            }
            status = DeviceManager.ReadReport(handle, out report);
            if (0 != status)
            {
                return status;
            }

            // skip the report ID
            Array.Copy(report, 1, sourceBuf, 0, 24);
            return 0;
        }
    }
}
