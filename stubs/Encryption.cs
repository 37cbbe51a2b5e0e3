// Stand-in for the native decryption plug-in of the Lua and CSV data: it decodes nothing and
// leaves the bytes as they are.
public static class Encryption
{
    public static void hrgdecrypt(byte[] data, int length)
    {
    }
}
