/*
 * Carries product id, transaction id and response data strings, all null by default.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class PurchaseModel : BaseModel<PurchaseModel>
	{
		public string productId = null;
		public string transactionId = null;
		public string responseData = null;
	}
}
