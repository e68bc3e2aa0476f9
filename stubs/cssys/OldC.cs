// Replacement for the maker's cssys library, which is not available: C's sprintf for %s, %d
// (flags '-', '+', '0' and a width) and %%.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace cssys
{
	public static class OldC
	{
		/// <summary>
		/// Only %s, %d and %% are converted here; any other conversion, such as %x, %5.2f or the
		/// space flag, stays in the text unchanged, unlike C's sprintf.
		/// </summary>
		private static readonly Regex Spec = new Regex(@"%([-+0]*)(\d*)([sd%])");

		public static string sprintf(string format, params object[] args)
		{
			int index = 0;
			return Spec.Replace(format, match =>
			{
				var flags = match.Groups[1].Value;
				var type = match.Groups[3].Value;
				if (type == "%")
				{
					return "%";
				}

				var text = type == "d"
					? Convert.ToInt64(args[index++], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
					: Convert.ToString(args[index++], CultureInfo.InvariantCulture);
				if (type == "d" && flags.Contains('+') && !text.StartsWith("-"))
				{
					text = "+" + text;
				}

				int width = match.Groups[2].Length > 0 ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
				if (flags.Contains('-'))
				{
					return text.PadRight(width);
				}
				if (type == "d" && flags.Contains('0') && (text.StartsWith("-") || text.StartsWith("+")))
				{
					return text[0] + text.Substring(1).PadLeft(width - 1, '0');
				}
				return text.PadLeft(width, type == "d" && flags.Contains('0') ? '0' : ' ');
			});
		}
	}
}
