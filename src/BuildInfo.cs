using UnityEngine;

// Builds the version string from the major, minor and build numbers.
public static class BuildInfo
{
    public const int    MajorVersion = 1;
    public const int    MinorVersion = 1;
    public const int    BuildNumber = 8;

    /// <summary>
    /// Gives "1.1.8" with the current constants.
    /// </summary>
    public static string    Version             { get { return string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, BuildNumber); } }
}
