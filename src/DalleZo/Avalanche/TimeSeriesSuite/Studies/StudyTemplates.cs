/*
 * ToStringComparer orders any objects by their string forms. SomeStudyTemplates builds
 * StudyTemplate5 instances in code. Each factory sets names, adds input and parameter properties
 * to Fields, assigns study code and a formatting specification, and adds plot definitions whose
 * expressions use those property names.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	using System;
	using System.Collections;
	using System.Drawing;

	#region Misc Helper Code

	public class ToStringComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			// Compares the strings, not the values, so 10 sorts before 9. A null x throws.
			return x.ToString().CompareTo(y.ToString());
		}
	}

	#endregion

	#region Template Examples

	public class SomeStudyTemplates
	{
		public static StudyTemplate5 CreateMovingAverageTemplate()
		{
			StudyTemplate5 result = new StudyTemplate5();
			result.ShortName = "MA";
			result.LongName = "Moving Average";

			DataSourceAndFieldsProperty dataSourceAndFieldsProperty_Input = new DataSourceAndFieldsProperty();
			dataSourceAndFieldsProperty_Input.Name = "Input";
			dataSourceAndFieldsProperty_Input.Fields.Add(new FieldProperty("InputField", "Default"));

			result.Fields.Add(dataSourceAndFieldsProperty_Input);

			IntProperty int_Period = new IntProperty();
			int_Period.Name = "Period";
			// Period defaults to 9 and is limited to the range 1 to 1439.
			int_Period.DefaultValue = new IntValue(9);
			int_Period.MinimumValue = 1;
			int_Period.MaximumValue = 1439;
			result.Fields.Add(int_Period);

			string code = "";

			// Undefined inputs are counted as zero, so one gap does not spoil the running totals
			// below.
			code += "double UndefinedToZero (double d) =\r\n";
			code += "    if IsDefined (d) then d else 0\r\n\r\n";

			// Reading input(n) as the value n bars back and this(1) as the series' own previous
			// value, the count grows when the newest value is defined and shrinks when the value
			// leaving the window was defined.
			code += "vector CountDefined (vector input, int period) =\r\n";
			code += "    UndefinedToZero (this (1)) + ToInt (IsDefined (input (0))) - ToInt (IsDefined (input (period)))\r\n\r\n";

			code += "vector SumDefined (vector input, int period) =\r\n";
			code += "    UndefinedToZero (this (1)) + UndefinedToZero (input (0)) - UndefinedToZero (input (period))\r\n\r\n";
			
			// Example with period 3 and inputs 2, 4, 6, 8: at 8 the sum is 12 + 8 - 2 = 18 and the
			// count is 3, so MA is 6.
			code += "vector MA (vector input, int period) =\r\n";
			code += "    SumDefined (input, period) (0) / CountDefined (input, period) (0)\r\n\r\n";

			result.StudyCode = code;

			result.FormattingSpecification = new FormattingSpecification("Input");

			// The expression names the InputField field and the Period property, so renaming
			// either means changing this text.
			result.Plots.Add(new PlotDefinition("Plot1", "MA (InputField, Period)", PlotType.Line, Color.Red));

			result.StudyPlacement = StudyPlacement.Overlay;

			return result;
		}

		public static StudyTemplate5 CreateTestTemplate()
		{
			StudyTemplate5 result = new StudyTemplate5();
			result.ShortName = "TST";
			result.LongName = "Test";

			DataSourceAndFieldsProperty dataSourceAndFieldsProperty_Input1 = new DataSourceAndFieldsProperty();
			dataSourceAndFieldsProperty_Input1.Name = "Input1";
			dataSourceAndFieldsProperty_Input1.Fields.Add(new FieldProperty("Field1", "Default"));
			// Each input starts on its own default symbol.
			dataSourceAndFieldsProperty_Input1.DefaultValue = new SymbolName("SP1!");
			result.Fields.Add(dataSourceAndFieldsProperty_Input1);

			DataSourceAndFieldsProperty dataSourceAndFieldsProperty_Input2 = new DataSourceAndFieldsProperty();
			dataSourceAndFieldsProperty_Input2.Name = "Input2";
			dataSourceAndFieldsProperty_Input2.Fields.Add(new FieldProperty("Field2", "Default"));
			dataSourceAndFieldsProperty_Input2.DefaultValue = new SymbolName("SPY");
			result.Fields.Add(dataSourceAndFieldsProperty_Input2);

			string code = "";

			// With empty study code, the plot computes Field1 minus Field2 directly from the two
			// inputs.
			result.StudyCode = code;

			result.FormattingSpecification = new FormattingSpecification("Input1");

			result.Plots.Add(new PlotDefinition("Plot1", "Field1(0) - Field2(0)", PlotType.Line, Color.Red));

			return result;
		}

	}
	
	#endregion
}
