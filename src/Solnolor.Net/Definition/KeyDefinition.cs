namespace Solnolor.Net.Definition
{
    public static class KeyDefinition
    {
        // lock flag read from the dongle at logon: 1 locked, 0 unlocked
        public static byte FLAG_LOCK = 0;
    }
}
