/*
 * Gathers the plugin's identifying values in one static class; each text value is fetched through
 * StringHelper.Get from a Strings entry on every access rather than stored.
 */
using MelveVo.Utils.Core;

namespace MelveVo.Plugin.Misc.SpeedTab;

public static class PluginLog
{
    #region Properties

    /// <summary>
    /// As a const, this integer is compiled into any caller that reads it.
    /// </summary>
    public const int ReleaseVersion = 206;
    public static string SystemName => StringHelper.Get(Strings.SystemName1);
    public static string SystemName2 => StringHelper.Get(Strings.SystemName2);
    public static string SystemName2All => StringHelper.Get(Strings.SystemName2All);
    /// <summary>
    /// Builds a new one-element array on every read, so a caller that changes it does not affect
    /// other callers.
    /// </summary>
    public static string[] SystemName2Packs => [StringHelper.Get(Strings.SystemName2Pack)];
    public static string SystemName3 => StringHelper.Get(Strings.SystemName3);
    public static string Folder => StringHelper.Get(Strings.Folder1);
    public static string DemoStoreUrl => StringHelper.Get(Strings.DemoStoreUrl);
    public static string PluginDemoCode => StringHelper.Get(Strings.PluginDemoCode);
    public static string PluginDemoCode2 => StringHelper.Get(Strings.PluginDemoCode2);
    public static string CodePwSystemFormat => StringHelper.Get(Strings.CodePwSystemFormat);
    public static DateTime NopCommerceReleaseDate => new(2026, 10, 27);

    #endregion
}
