namespace MelveVo.Plugin.Misc.SpeedTab.Logger;

/// <summary>
/// Represents the licence state of the store
/// </summary>
public enum LicenseStatus
{
    Registered,
    Trial,
    TrialExpired,
    Expired
}
