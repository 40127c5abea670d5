/*
 * Holds the counts from a product import and the SKUs that were not found, a list the constructor
 * starts empty rather than null.
 */
namespace MelveVo.Plugin.Misc.SpeedTab.Services
{
	public class SpeedTabProductImportResult
	{
		public SpeedTabProductImportResult()
		{
			NotFoundSkus = new List<string>();
		}
		public int TotalSkus { get; set; }
		public int Added { get; set; }
		public int AlreadyAttached { get; set; }
		public int Deleted { get; set; }
		public IList<string> NotFoundSkus { get; set; }
	}
}
