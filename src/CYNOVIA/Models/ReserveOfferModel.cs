/*
 * Holds a single reserved flag, false until set, reachable through
 * BaseModel<ReserveOfferModel>.Instance.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class ReserveOfferModel : BaseModel<ReserveOfferModel>
	{
		public bool reserved = false;
	}
}
