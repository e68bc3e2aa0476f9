// Replacement for the maker's CsCalcLib library, which is not available: a calculator value.
using System.Globalization;

namespace CsCalcLib
{
	public class SCValue
	{
		private readonly double _value;

		public SCValue(double value)
		{
			_value = value;
		}

		//数値の文字列から作成する（数値でなければ例外）
		public SCValue(string text)
		{
			_value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public string String
		{
			get { return _value.ToString("R", CultureInfo.InvariantCulture); }
		}
	}
}
