// Stand-in for the maker's utility library MelveVo.Utils.Core. The real library hides the
// plug-in's own strings; this stand-in names what is asked for and answers an empty string.
namespace MelveVo.Utils.Core;

/// <summary>
/// Names of the hidden strings the plug-in asks for
/// </summary>
public enum Strings
{
    SystemName1,
    SystemName2,
    SystemName2All,
    SystemName2Pack,
    SystemName3,
    Folder1,
    DemoStoreUrl,
    PluginDemoCode,
    PluginDemoCode2,
    CodePwSystemFormat
}

/// <summary>
/// Reads a hidden string; the stand-in holds none of them
/// </summary>
public static class StringHelper
{
    public static string Get(Strings name) => string.Empty;
}
