// Replacement for the maker's CsCalcLib library, which is not available: the calculator engine,
// reduced to its assigned variables.
using System;
using System.Collections.Generic;

namespace CsCalcLib
{
	public class CalcMain
	{
		private readonly Dictionary<string, SCValue> _variables = new Dictionary<string, SCValue>();

		public IEnumerable<KeyValuePair<string, SCValue>> AssignedVariables
		{
			get { return _variables; }
		}

		//変数を追加する（overwriteでなければ同名の変数は例外）
		public void AddVariable(string name, SCValue value, bool overwrite)
		{
			if (!overwrite && _variables.ContainsKey(name))
			{
				throw new ArgumentException("The variable '" + name + "' is already defined.");
			}
			_variables[name] = value;
		}

		public void RemoveAllVariablesByAssigned()
		{
			_variables.Clear();
		}
	}
}
