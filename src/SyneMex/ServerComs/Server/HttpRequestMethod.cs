/*
 * Two request methods, get (0) and post (1); get is default.
 */
namespace SyneMex.ServerComs.Server
{
	public enum HttpRequestMethod
	{
		get,
		post
	}
}
