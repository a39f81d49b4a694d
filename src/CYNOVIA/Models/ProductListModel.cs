/*
 * Carries an array of product id strings and no logic.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class ProductListModel : BaseModel<ProductListModel>
	{
		public string[] productIds;
	}
}
