using System;
using System.Collections.Generic;
using System.IO;
using HidSharp;

namespace Solnolor.Net.HID
{
    public class HIDDeviceManager
    {
        // the HID devices the dongles are looked for in; a stand-in list is plugged in here
        public static DeviceList Devices = DeviceList.Local;

        // open dongles by handle, shared by every manager
        static Dictionary<long, HidStream> OpenStreams = new Dictionary<long, HidStream>();
        static long LastHandle = 0;

        /*
         * open every HID device with the given vendor and product ID
         * On entry:
         *	vendorID:      USB vendor ID
         *	productID:     USB product ID
         *	maxCount:      most devices to open
         * On exit:
         *	return:        the handles of the opened devices, none if none was found
         */
        internal long[] OpenDevices(
            int vendorID,
            int productID,
            int maxCount
        )
        {
            List<long> handles = new List<long>();
            HidStream stream;

            foreach (HidDevice device in Devices.GetHidDevices(vendorID, productID))
            {
                if (handles.Count < maxCount && device.TryOpen(out stream))
                {
                    LastHandle++;
                    OpenStreams[LastHandle] = stream;
                    handles.Add(LastHandle);
                }
            }
            return handles.ToArray();
        }

        /*
         * write one output report, zero-padded to the device's output report length
         * On entry:
         *	handle:        HID handle
         *	report:        report ID, then the report's data
         * On exit:
         *	return:        0,no error; else, fail.
         */
        internal long WriteReport(
            long handle,
            byte[] report
        )
        {
            HidStream stream;
            if (!OpenStreams.TryGetValue(handle, out stream))
            {
                return 0xA0102;// KEY_ERR_INVALID
            }

            byte[] buffer = new byte[stream.Device.GetMaxOutputReportLength()];
            Array.Copy(report, buffer, report.Length);
            try
            {
                stream.Write(buffer);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }
            return 0;
        }

        /*
         * read one input report
         * On entry:
         *	handle:        HID handle
         * On exit:
         *	report:        report ID, then the report's data
         *	return:        0,no error; else, fail.
         */
        internal long ReadReport(
            long handle,
            out byte[] report
        )
        {
            HidStream stream;
            report = null;
            if (!OpenStreams.TryGetValue(handle, out stream))
            {
                return 0xA0102;// KEY_ERR_INVALID
            }

            try
            {
                report = stream.Read();
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                return 0xFFFF;// KEY_ERR_READWRITE
            }
            return 0;
        }

        /*
         * close one device and forget its handle
         * On entry:
         *	handle:        HID handle
         * On exit:
         */
        internal void ReleaseOneDevice(long handle)
        {
            HidStream stream;
            if (OpenStreams.TryGetValue(handle, out stream))
            {
                stream.Dispose();
                OpenStreams.Remove(handle);
            }
        }
    }
}
