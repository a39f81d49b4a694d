/*
 * Holds token data and finds a token by its numeric id.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class TokenListModel : BaseModel<TokenListModel>
	{
		public TokenDataModel[] tokenList;

		/// <summary>
		/// Scans linearly and returns the first token with the id; returns null when the list is
		/// null or nothing matches.
		/// </summary>
		public TokenDataModel GetTokenById(int id)
		{
            if (tokenList != null)
            {
                foreach (TokenDataModel tokenData in tokenList)
                {
                    if (tokenData.id == id)
                    {
                        return tokenData;
                    }
                }
            }
            return null;
        }
	}
}
