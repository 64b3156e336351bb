namespace Solnolor.Net.Definition
{
    /*
     * commands sent to the dongle, one byte each in the output report
     */
    public enum enmAppCommand : byte
    {
        Dongle_PushPopUser = 0x01,
        Dongle_GETHID = 0x02,
        Dongle_WRITE_USERID = 0x03,
        Dongle_READ_USERID = 0x04,
        Dongle_READDATA = 0x05,
        Dongle_WRITEDATA = 0x06,
        Dongle_CHECKPASSWORD = 0x07,
        Dongle_SETUSERPSRD = 0x08,
        Dongle_READRANDOM = 0x09,
        Dongle_SEEDCODE = 0x0A,
        Dongle_WRITEMODULE = 0x0B,
        Dongle_READMODULE = 0x0C,
        Dongle_CHECKMOD = 0x0D,
        Dongle_DECREASE = 0x0E,
        Dongle_WRITEARITH = 0x0F,
        Dongle_COMPUTE = 0x10,
        Dongle_AGENTBURN = 0x11,
        EPS_TEA_ENDE = 0x12,
        Dongle_SetTime = 0x13,
        Dongle_GetTime = 0x14
    }
}
