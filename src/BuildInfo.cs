/// <summary>
/// Compile-time app version and 14-digit yyyyMMddHHmmss build stamp.
/// </summary>
public static class BuildInfo
{
    public const string Version = "1.4";
    public const string BuildTime = "20260917134759";
}
