/// <summary>
/// Holds the version parts as string constants, with an empty release type.
/// </summary>
static class AssemblyVersion
{
    public const string MAJOR_VERSION = "3";
    public const string MINOR_VERSION = "3";
    public const string REVISION_VERSION = "255";
    public const string RELEASE_TYPE = "";
}
