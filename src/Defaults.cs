namespace MelveVo.Plugin.Misc.SpeedTab;

/// <summary>
/// Represents the plug-in's view locations
/// </summary>
public static class Defaults
{
    public static string ViewsPath => "~/Plugins/MelveVo.SpeedTab/Views/Admin/";

    public static string ViewExtension => ".cshtml";
}
