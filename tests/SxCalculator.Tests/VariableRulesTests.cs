/*
 * Checks that re-adding an existing variable name without overwrite throws and leaves one entry,
 * and that text which is not a number cannot become a value.
 */
using System;
using CsCalcLib;
using Xunit;

namespace SxCalculator.Tests
{
	// The rules the Variables dialog rests on when it closes.
	public class VariableRulesTests
	{
		[Fact]
		public void SecondDefinitionOfANameIsRefused()
		{
			var calc = new CalcMain();
			calc.AddVariable("x", new SCValue(1d), false);

			Assert.ThrowsAny<Exception>(() => calc.AddVariable("x", new SCValue("2"), false));
			Assert.Single(calc.AssignedVariables);
		}

		[Fact]
		public void TextThatIsNoNumberIsRefused()
		{
			Assert.ThrowsAny<Exception>(() => new SCValue("abc"));
			// "1.5" survives the invariant-culture parse and the round-trip "R" format unchanged.
			Assert.Equal("1.5", new SCValue("1.5").String);
		}
	}
}
