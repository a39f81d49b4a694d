using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// One entry of the server's bundle map: the bundle that stands for a bundle id (BundleMapperModel).
	/// </summary>
	[Serializable]
	public class BundleDataModel
	{
		public string id;
		public string bundle;
	}
}
