// Stand-in for the KeyLok USB dongle API (a device that can't be had here).
// It reports no dongle, so the licence checks that read it stay in force; only a test's own
// call to Attach makes it report one, with the registers the test gives.
using System.Collections.Generic;

static class KeyLok
{
    private static Dictionary<int, int> registers;
    private static bool authorized;

    public static bool IsPresent()
    {
        return registers != null;
    }

    public static void AuthorizeRead()
    {
        authorized = registers != null;
    }

    public static int ReadRegister(int address)
    {
        int value;
        return authorized && registers.TryGetValue(address, out value) ? value : 0;
    }

    /// <summary>For tests only: a dongle with these registers is plugged in (null: none).</summary>
    public static void Attach(Dictionary<int, int> dongleRegisters)
    {
        registers = dongleRegisters;
        authorized = false;
    }
}
