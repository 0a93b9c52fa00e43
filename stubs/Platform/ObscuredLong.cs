// Stand-in for ObscuredLong of an anti-cheat toolkit (CodeStage.AntiCheat.ObscuredTypes): a long
// kept XOR-ed with a key in memory, converted implicitly to and from long.
public struct ObscuredLong
{
    private const long cryptoKey = 444442L;

    // The default value (key 0, hidden 0) reads as 0.
    private long currentCryptoKey;
    private long hiddenValue;

    public static implicit operator ObscuredLong(long value)
    {
        var obscured = new ObscuredLong();
        obscured.currentCryptoKey = cryptoKey;
        obscured.hiddenValue = value ^ cryptoKey;
        return obscured;
    }

    public static implicit operator long(ObscuredLong value)
    {
        return value.hiddenValue ^ value.currentCryptoKey;
    }
}
