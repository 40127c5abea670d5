/*
 * Exports the SKUs of products attached to a speed tab item as a CSV or XLSX file, and imports a
 * SKU list from such a file to attach the matching products. Export loads the item's mappings,
 * resolves their products in batches and builds the file from the deduplicated SKUs. Import
 * buffers the upload, chooses a parser by file extension and reads only the first column. It then
 * trims and deduplicates the values, drops a leading header and looks up products by SKU in
 * batches. Finally it inserts mappings for products not yet attached, optionally deletes mappings
 * for products absent from the file, and reports the counts.
 */
using ClosedXML.Excel;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using System.Text;

namespace MelveVo.Plugin.Misc.SpeedTab.Services;

public class SpeedTabExportImportService : ISpeedTabExportImportService
{
    #region Fields   

    private const string SkuHeader = "SKU";
    /// <summary>
    /// Caps how many ids or SKUs go into one lookup call; for example, 1200 ids are fetched as
    /// batches of 500, 500 and 200.
    /// </summary>
    private const int SkuLookupBatchSize = 500;

    private readonly ISpeedTabService _speedTabService;
    private readonly IProductService _productService;
    private readonly ILocalizationService _localizationService;
    #endregion

    #region Ctor   

    public SpeedTabExportImportService(ISpeedTabService speedTabService,
        IProductService productService,
        ILocalizationService localizationService)
    {
        _speedTabService = speedTabService;
        _productService = productService;
        _localizationService = localizationService;
    }
    #endregion

    #region Methods   
    /// <summary>
    /// Loads every mapping, since the page size is int.MaxValue, and fetches each distinct product
    /// once. A mapping whose product the lookup does not return is skipped, and so is a blank SKU.
    /// SKUs that differ only by letter case are emitted once, keeping the first.
    /// </summary>
    private async Task<IList<string>> GetAttachedProductSkusAsync(int speedTabItemId)
    {
        var speedTabProducts = await _speedTabService.GetSpeedTabProductsBySpeedTabItemIdAsync(speedTabItemId, 0, int.MaxValue);

        var productIds = speedTabProducts.Select(product => product.ProductId).Distinct().ToList();
        var productsById = new Dictionary<int, Nop.Core.Domain.Catalog.Product>();

        foreach (var productIdsBatch in productIds.Chunk(SkuLookupBatchSize))
        {
            var products = await _productService.GetProductsByIdsAsync(productIdsBatch);

            foreach (var product in products)
                productsById[product.Id] = product;
        }

        var skus = new List<string>();
        var seenSkus = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Ordering by mapping Id makes the exported order follow the order in which the mappings
        // were created.
        foreach (var speedTabProduct in speedTabProducts.OrderBy(product => product.Id))
        {
            if (!productsById.TryGetValue(speedTabProduct.ProductId, out var product))
                continue;

            var sku = product.Sku?.Trim();

            if (!string.IsNullOrEmpty(sku) && seenSkus.Add(sku))
                skus.Add(sku);
        }

        return skus;
    }
    /// <summary>
    /// Writes a header line, then one SKU per line, and prepends the UTF-8 byte order mark;
    /// DecodeCsv detects that mark when the file is imported again.
    /// </summary>
    private static byte[] BuildCsv(IList<string> skus)
    {
        var content = new StringBuilder();

        content.Append(SkuHeader).Append(Environment.NewLine);

        foreach (var sku in skus)
            content.Append(EscapeCsvValue(sku)).Append(Environment.NewLine);

        var preamble = Encoding.UTF8.GetPreamble();
        var bytes = Encoding.UTF8.GetBytes(content.ToString());

        return preamble.Concat(bytes).ToArray();
    }
    private static byte[] BuildXlsx(IList<string> skus)
    {
        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add("Products");

        var skuColumn = worksheet.Column(1);
        // "@" is the spreadsheet text number format, so SKU cells are shown as text instead of
        // being reinterpreted as numbers.
        skuColumn.Style.NumberFormat.Format = "@";
        skuColumn.Width = 30;

        worksheet.Cell(1, 1).SetValue(SkuHeader);
        worksheet.Cell(1, 1).Style.Font.Bold = true;

        for (var i = 0; i < skus.Count; i++)
        {
            // Row 1 holds the header, so SKU i goes to row i + 2; the first SKU lands in row 2.
            worksheet.Cell(i + 2, 1).SetValue(skus[i]);
        }

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Quotes a value only if it contains a quote, any delimiter that ParseCsv accepts, or a line
    /// break, and doubles each inner quote; for example, A"B becomes "A""B".
    /// </summary>
    private static string EscapeCsvValue(string value)
    {
        if (value.IndexOfAny(new[] { '"', ',', ';', '\t', '\r', '\n' }) < 0)
            return value;

        return $"\"{value.Replace("\"", "\"\"")}\"";
    }

    /// <summary>
    /// Decodes strictly, because the encoding throws on invalid bytes, and honours a byte order
    /// mark when one is present. If the bytes are not valid UTF-8 it falls back to Latin-1, which
    /// maps every byte to a character and cannot fail.
    /// </summary>
    private static string DecodeCsv(byte[] bytes)
    {
        using var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true);

        try
        {
            return reader.ReadToEnd();
        }
        catch (DecoderFallbackException)
        {
            return Encoding.Latin1.GetString(bytes);
        }
    }

    /// <summary>
    /// Returns the first field of every line. Comma, semicolon and tab all count as delimiters, and
    /// text after the first delimiter on a line is discarded. Empty lines produce empty entries,
    /// which the caller filters out.
    /// </summary>
    private static IList<string> ParseCsv(string content)
    {
        var rows = new List<string>();
        var value = new StringBuilder();
        // Counts the delimiters seen on the current line; characters are collected only while this
        // is zero, which means only for field 0.
        var delimiterCount = 0;
        // Becomes true once the current field has non-whitespace text or has opened a quote, so a
        // quote can open a quoted section only after leading whitespace or nothing.
        var hasValue = false;
        var inQuotes = false;

        for (var i = 0; i < content.Length; i++)
        {
            var c = content[i];

            if (inQuotes)
            {
                if (c == '"')
                {
                    // Inside quotes, a doubled quote stands for one literal quote, and the second
                    // quote is skipped.
                    if (i + 1 < content.Length && content[i + 1] == '"')
                    {
                        if (delimiterCount == 0)
                            value.Append(c);

                        i++;
                    }
                    else
                    {
                        // Text after the closing quote in the same field is appended as ordinary
                        // characters.
                        inQuotes = false;
                    }
                }
                else
                {
                    if (delimiterCount == 0)
                        value.Append(c);
                }

                continue;
            }

            switch (c)
            {
                // A quote that appears after content falls through to the default case and is kept
                // literally; for example, AB"C yields AB"C.
                case '"' when !hasValue:
                    inQuotes = true;
                    hasValue = true;
                    break;
                case ',':
                case ';':
                case '\t':
                    delimiterCount++;
                    hasValue = false;
                    break;
                // Line breaks inside quotes never reach this case because the quoted branch
                // handles them first, so a quoted field can span lines. CRLF counts as a single
                // break.
                case '\r':
                case '\n':
                    rows.Add(value.ToString());
                    value.Clear();
                    delimiterCount = 0;
                    hasValue = false;

                    if (c == '\r' && i + 1 < content.Length && content[i + 1] == '\n')
                        i++;

                    break;
                default:
                    if (delimiterCount == 0)
                        value.Append(c);

                    if (!char.IsWhiteSpace(c))
                        hasValue = true;
                    break;
            }
        }

        // Adds the last line even if there is no trailing newline; empty content yields one empty
        // entry.
        rows.Add(value.ToString());

        return rows;
    }

    /// <summary>
    /// Reads only the first worksheet and only the used cells of column A, skipping empty cells. It
    /// uses the formatted string, so numeric cells come back as they are displayed. The stream must
    /// be positioned at its start.
    /// </summary>
    private static IList<string> ReadXlsxFirstColumn(Stream stream)
    {
        using var workbook = new XLWorkbook(stream);
        var worksheet = workbook.Worksheets.FirstOrDefault();

        if (worksheet == null)
            return new List<string>();

        return worksheet.Column(1).CellsUsed()
            .Select(cell => cell.GetFormattedString())
            .ToList();
    }
    #endregion

    #region Export / Import

    public virtual async Task<byte[]> ExportProductsToCsvAsync(int speedTabItemId)
    {
        var skus = await GetAttachedProductSkusAsync(speedTabItemId);

        return BuildCsv(skus);
    }

    public virtual async Task<byte[]> ExportProductsToXlsxAsync(int speedTabItemId)
    {
        var skus = await GetAttachedProductSkusAsync(speedTabItemId);

        return BuildXlsx(skus);
    }

    public virtual async Task<SpeedTabProductImportResult> ImportProductsAsync(int speedTabItemId,
        Stream stream,
        string fileName,
        bool deleteMissing)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));

        using var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream);
        // CopyToAsync leaves the position at the end, and the XLSX reader reads from the current
        // position, so it must be rewound.
        memoryStream.Position = 0;

        IList<string> firstColumn;
        // A null file name has no extension and ends in the unsupported-file error; lowercasing
        // lets ".CSV" match.
        var extension = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();

        if (extension == ".csv" || extension == ".txt")
        {
            firstColumn = ParseCsv(DecodeCsv(memoryStream.ToArray()));
        }
        else if (extension == ".xlsx" || extension == ".xlsm")
        {
            firstColumn = ReadXlsxFirstColumn(memoryStream);
        }
        else
        {
            throw new NopException(await _localizationService.GetResourceAsync("MelveVo.SpeedTab.Import.UnsupportedFile"));
        }

        // Trims the values, drops blanks and removes case-insensitive duplicates, keeping the
        // first occurrence.
        var skus = firstColumn
            .Select(value => value?.Trim())
            .Where(value => !string.IsNullOrEmpty(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The header is removed only when it is the first value remaining, compared without regard
        // to case.
        if (skus.Any() && skus[0].Equals(SkuHeader, StringComparison.OrdinalIgnoreCase))
            skus.RemoveAt(0);

        if (!skus.Any())
            throw new NopException(await _localizationService.GetResourceAsync("MelveVo.SpeedTab.Import.NoSkus"));

        var products = new List<Nop.Core.Domain.Catalog.Product>();

        foreach (var skusBatch in skus.Chunk(SkuLookupBatchSize))
        {
            products.AddRange(await _productService.GetProductsBySkuAsync(skusBatch, 0));
        }

        // Matches the returned products' trimmed SKUs case-insensitively, so NotFoundSkus is
        // computed against the same normalised input values.
        var foundSkus = new HashSet<string>(products.Select(product => product.Sku.Trim()), StringComparer.OrdinalIgnoreCase);

        // TotalSkus counts the distinct SKUs left after the header is removed.
        var result = new SpeedTabProductImportResult
        {
            TotalSkus = skus.Count,
            NotFoundSkus = skus.Where(sku => !foundSkus.Contains(sku)).ToList()
        };

        //load existing mappings
        var speedTabProducts = await _speedTabService.GetSpeedTabProductsBySpeedTabItemIdAsync(speedTabItemId, 0, int.MaxValue);
        var attachedProductIds = speedTabProducts.Select(product => product.ProductId).ToHashSet();

        //insert new mappings
        var importedProductIds = products.Select(product => product.Id).ToHashSet();
        // Only products not yet attached get a mapping; importedProductIds is a set, so a product
        // returned twice is inserted once.
        var speedTabProductsToInsert = importedProductIds
            .Where(productId => !attachedProductIds.Contains(productId))
            .Select(productId => new SpeedTabProduct
            {
                SpeedTabItemId = speedTabItemId,
                ProductId = productId
            })
            .ToList();

        await _speedTabService.InsertSpeedTabProductsAsync(speedTabProductsToInsert);

        result.Added = speedTabProductsToInsert.Count;
        // Matched products minus new mappings; for example, 10 matched and 7 inserted gives 3.
        result.AlreadyAttached = importedProductIds.Count - speedTabProductsToInsert.Count;

        //delete mappings missing in the imported list
        if (deleteMissing)
        {
            // Uses the mappings loaded before the insert, so newly added mappings are never
            // deleted. When deleteMissing is false, Deleted keeps its default value.
            var speedTabProductsToDelete = speedTabProducts
                .Where(product => !importedProductIds.Contains(product.ProductId))
                .ToList();

            await _speedTabService.DeleteSpeedTabProductsAsync(speedTabProductsToDelete);

            result.Deleted = speedTabProductsToDelete.Count;
        }

        return result;
    }
    #endregion
}
