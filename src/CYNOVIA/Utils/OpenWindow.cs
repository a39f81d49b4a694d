/*
 * Opens the given URL through Unity's Application.OpenURL.
 */
using UnityEngine;

namespace CYNOVIA.Utils
{
    public class OpenWindow
    {
        public static void OpenWebURL(string url)
        {
            Application.OpenURL(url);
        }
    }
}
