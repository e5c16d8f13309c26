/*
 * Linear unit conversion y = x × Factor + Delta, with its inverse. Factor and Delta come from the
 * three-argument constructor or from Initialize; the name-only constructor leaves both zero until
 * Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Privitix.Localization
{
	using Privitix.Serialization;

	[Serialize]
	public class LinearConverter : Converter
	{
		static Logger m_nlog = LogManager.GetCurrentClassLogger();

		double m_dblFactor;
		double m_dblDelta;

		public LinearConverter(String strTypeName)
			: base(strTypeName)
		{
		}

		public LinearConverter(String strTypeName, Double dblFactor, double dblDelta)
			: this(strTypeName)
		{
			m_dblDelta = dblDelta;
			m_dblFactor = dblFactor;
		}

		public override double Convert(double dblValue)
		{
			return dblValue * m_dblFactor + m_dblDelta;
		}

		/// <summary>
		/// Solves for x: factor 1/F, delta −D/F. With F 1.8 and D 32, 100 maps to 212, and the
		/// inverse gives 212 × 0.5556 − 17.78 ≈ 100. A zero factor yields a converter mapping
		/// everything to 0.
		/// </summary>
		public override IConverter GetInverse()
		{
			double dblDelta = m_dblFactor == 0 ? 0 : (-m_dblDelta / m_dblFactor);
			double dblFactor = m_dblFactor == 0 ? 0 : (1 / m_dblFactor);

			return new LinearConverter(this.TypeName, dblFactor, dblDelta);
		}

		[Serialize]
		public double Factor
		{
			get
			{
				return m_dblFactor;
			}
		}

		[Serialize]
		public double Delta
		{
			get
			{
				return m_dblDelta;
			}
		}

		/// <summary>
		/// Needs both keys, parsed with invariant culture so "1.8" always uses a dot; a failed
		/// Delta parse throws after Factor has been replaced.
		/// </summary>
		public override void Initialize(Dictionary<string, string> parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("Linear Converter arguments is must have values");
			}
			if (!parameters.ContainsKey("Factor"))
			{
				throw new ArgumentException("Linear Converter requires a Factor attribute");
			}
			if (!parameters.ContainsKey("Delta"))
			{
				throw new ArgumentException("Linear Converter requires a Delta attribute");
			}
			m_dblFactor = 0;
			if (!Double.TryParse(parameters["Factor"], System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out m_dblFactor))
			{
				throw new FormatException("Invalid Factor attribute");
			}
			m_dblDelta = 0;
			if (!Double.TryParse(parameters["Delta"], System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out m_dblDelta))
			{
				throw new FormatException("Invalid Delta attribute");
			}
		}
	}
}
