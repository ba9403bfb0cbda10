/// <summary>
/// The application's bundle identifier, which is also the package of the Android plug-in.
/// </summary>
public class TrackedBundleVersion
{
    public static readonly string bundleIdentifier = "com.ixrarex.potprofit";
}
