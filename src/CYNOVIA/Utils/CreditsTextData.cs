/*
 * Holds serialized settings in an asset created from the editor menu: a format string, a threshold
 * with a divisor and suffix, and a second threshold with its own format.
 */
using UnityEngine;
using System;

namespace CYNOVIA.Utils
{
    [Serializable]
    [CreateAssetMenu(menuName = "CreditsTextDisplay/Data", fileName = "CreditsTextData")]
    public class CreditsTextData : ScriptableObject
    {
        public string m_format;

        public long m_truncateThreshold;
        public long m_truncateDivisor;
        public string m_truncateSuffix;

        public long m_truncateFormatThreshold;
        public string m_truncateFormat;
    }
}
