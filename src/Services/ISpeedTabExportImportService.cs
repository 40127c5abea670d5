namespace MelveVo.Plugin.Misc.SpeedTab.Services;

/// <summary>
/// Represents the service that exports and imports the SKUs of a tab's products
/// </summary>
public interface ISpeedTabExportImportService
{
    Task<byte[]> ExportProductsToCsvAsync(int speedTabItemId);

    Task<byte[]> ExportProductsToXlsxAsync(int speedTabItemId);

    Task<SpeedTabProductImportResult> ImportProductsAsync(int speedTabItemId, Stream stream, string fileName, bool deleteMissing);
}
