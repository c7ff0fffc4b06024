namespace TelroTia
{
    /// <summary>Single button visual type.</summary>
    public enum BtnKind { Nav, Small, Play, Win }
}
