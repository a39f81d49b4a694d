using UnityEngine;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Utilization class for truncating credit numbers.
	/// Separating it from normal text numbers because we need to handle cases such as "10.1M" with the suffix.
	/// </summary>
	[System.Serializable]
	public class TmpCreditsTextFormatter : TmpTextFormatter
	{
		[SerializeField]
		protected long m_truncateThreshold = 100000000;

		[SerializeField]
		protected long m_truncateDivisor = 1000000;

		[SerializeField]
		protected string m_truncateSuffix = "M";

		[SerializeField]
		protected long m_truncateFormatThreshold = 10000;

		[SerializeField]
		protected string m_truncateFormat = "{0:#,#0} {1}";

		public override void SetText(params object[] a_args)
		{
			if (a_args.Length == 0)
			{
				return;
			}

			var amt = System.Convert.ToInt64(a_args[0]);

			if (amt >= m_truncateThreshold)
			{
				//"truncate" the value if not set
				if (m_truncateDivisor <= 0)
				{
					m_truncateDivisor = m_truncateThreshold;
				}

				var fTmp = (float)amt / (float)m_truncateDivisor;
				var lTmp = Mathf.FloorToInt(amt / m_truncateDivisor);

				var format = m_format;

				//consider decimal
				if (fTmp < m_truncateFormatThreshold)
				{
					//truncate with the format assigned
					m_format = m_truncateFormat;
					base.SetText(fTmp, m_truncateSuffix);
				}
				else
				{
					//truncate with the format specified
					base.SetText(lTmp, m_truncateSuffix);
				}

				m_format = format;
			}
			else
			{
				base.SetText(amt, string.Empty);
			}
		}
	}
}
