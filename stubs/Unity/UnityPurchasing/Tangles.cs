// Stand-in for Unity IAP's generated receipt key classes (GooglePlayTangle, AppleTangle): they hold no key, so no receipt can pass validation.
public class GooglePlayTangle
{
    public static byte[] Data() => new byte[0];
}

public class AppleTangle
{
    public static byte[] Data() => new byte[0];
}
