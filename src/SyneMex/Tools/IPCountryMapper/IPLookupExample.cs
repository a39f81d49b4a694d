/*
 * UI handler that looks up the country name and code for the IP typed into an input field and
 * writes them to two text labels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SyneMex.Tools.IPCountryMapper
{
    public class IPLookupExample : MonoBehaviour
    {
        public InputField IPAddress;
        public Text CountryName;
        public Text CountryCode;

        public void OnLookupClicked()
        {
            // An empty input skips the lookup entirely, so the labels keep their previous text.
            if (IPAddress.text.Length > 0)
            {
                var ipAddress = IPAddress.text;
                var countryName = IPCountryInfo.GetCountryName(ipAddress);
                var countryCode = IPCountryInfo.GetCountryCode(ipAddress);

                Debug.LogFormat("IP Address: {0} - Country Code: {1} - Country Name: {2}", ipAddress, countryCode, countryName);

                CountryName.text = countryName;
                CountryCode.text = countryCode;
            }   
        }
    }
}
