/// <summary>
/// The keys of the messages sent to the station page. They are hidden strings, not decoded here:
/// every key reads empty.
/// </summary>
internal static class MessageKeys
{
    internal static string hz() { return string.Empty; }
    internal static string ia() { return string.Empty; }
    internal static string ib() { return string.Empty; }
    internal static string ic() { return string.Empty; }
    internal static string id() { return string.Empty; }
    internal static string ie() { return string.Empty; }
    internal static string ih() { return string.Empty; }
    internal static string ii() { return string.Empty; }
    internal static string ij() { return string.Empty; }
    internal static string il() { return string.Empty; }
    internal static string im() { return string.Empty; }
    internal static string io() { return string.Empty; }
    internal static string ip() { return string.Empty; }
    internal static string iq() { return string.Empty; }
    internal static string ir() { return string.Empty; }
    internal static string it() { return string.Empty; }
    internal static string iv() { return string.Empty; }
    internal static string iz() { return string.Empty; }
    internal static string ja() { return string.Empty; }
    internal static string jb() { return string.Empty; }
    internal static string jc() { return string.Empty; }
    internal static string jf() { return string.Empty; }
    internal static string ji() { return string.Empty; }
    internal static string jj() { return string.Empty; }
    internal static string jk() { return string.Empty; }
    internal static string jl() { return string.Empty; }
    internal static string jm() { return string.Empty; }
    internal static string jn() { return string.Empty; }
    internal static string jo() { return string.Empty; }
    internal static string jp() { return string.Empty; }
    internal static string jq() { return string.Empty; }
    internal static string jr() { return string.Empty; }
    internal static string js() { return string.Empty; }
    internal static string jt() { return string.Empty; }
    internal static string ju() { return string.Empty; }
    internal static string jv() { return string.Empty; }
    internal static string jw() { return string.Empty; }
    internal static string jx() { return string.Empty; }
    internal static string jy() { return string.Empty; }
    internal static string jz() { return string.Empty; }
    internal static string ka() { return string.Empty; }
    internal static string kb() { return string.Empty; }
    internal static string kc() { return string.Empty; }
    internal static string kd() { return string.Empty; }
    internal static string ke() { return string.Empty; }
    internal static string kf() { return string.Empty; }
    internal static string kg() { return string.Empty; }
    internal static string kh() { return string.Empty; }
    internal static string ki() { return string.Empty; }
    internal static string kj() { return string.Empty; }
    internal static string kk() { return string.Empty; }
    internal static string kl() { return string.Empty; }
    internal static string km() { return string.Empty; }
    internal static string kn() { return string.Empty; }
    internal static string ko() { return string.Empty; }
    internal static string kp() { return string.Empty; }
    internal static string sh() { return string.Empty; }
}
