/*
 * Classifies HTTP status codes and gives short descriptions. IsErrorStatusCode treats 401 and
 * above as errors, and GetStatusCodeDescription names a fixed set of common codes. Any other code
 * is labelled as unknown.
 */
using System.Net;

namespace SyneMex.Utils
{
    public static class HttpStatusCodeUtil
    {
        /// <summary>
        /// 400 does not count as an error here, while 401, 404 and 500 all do. Codes that fall
        /// outside the standard range, such as 999, also return true.
        /// </summary>
        public static bool IsErrorStatusCode(long code)
        {
            return code >= (long)HttpStatusCode.Unauthorized; // 401
        }

        public static string GetStatusCodeDescription(long code)
        {
            // This default is kept for any code without a case, so 302 gives "Unknown: 302".
            var message = string.Format("Unknown: {0}", code);
            // Each enum value is cast to long so that it can be matched against the long
            // parameter.
            switch (code) {
                case (long)HttpStatusCode.OK: // 200
                    message = "OK";
                    break;
                case (long)HttpStatusCode.Created: // 201
                    message = "Created";
                    break;
                case (long)HttpStatusCode.NoContent: // 204
                    message = "No Content";
                    break;
                case (long)HttpStatusCode.NotModified: // 304
                    message = "Not Modified";
                    break;
                case (long)HttpStatusCode.BadRequest: // 400
                    message = "Bad Request";
                    break;
                case (long)HttpStatusCode.Unauthorized: // 401
                    message = "Unauthorized";
                    break;
                case (long)HttpStatusCode.Forbidden: // 403
                    message = "Forbidden";
                    break;
                case (long)HttpStatusCode.NotFound: // 404
                    message = "Not Found";
                    break;
                case (long)HttpStatusCode.Conflict: // 409
                    message = "Conflict";
                    break;
                case (long)HttpStatusCode.InternalServerError: // 500
                    message = "Internal Server Error";
                    break;
            }
            return message;
        }
    }
}
