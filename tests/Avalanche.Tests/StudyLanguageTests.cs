using System;
using System.Collections;
using System.Reflection;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class StudyLanguageTests
	{
		/// <summary>
		/// The closing prices of the bars, one bar at a time, as the field-bound input of a study.
		/// </summary>
		private class Closes : ScalarToVectorFunction
		{
			private readonly double[] myCloses;
			public int Bar = -1;

			public Closes(double[] closes)
			{
				myCloses = closes;
			}

			public override double ComputeNext(bool initial)
			{
				return myCloses[Bar];
			}

			public override bool StructuralEquals(object o)
			{
				return o == this;
			}
		}

		private static Type Compile(string code)
		{
			AbstractSyntaxTree ast = StudyLanguageParser.ParseKnownClass(new ImprovedStringReader(code),
				new Identifier("MyStudyClass1", new DummySourceLocation()),
				new SourceLocationExtractor(ImprovedStringReader.ExtractLocation));
			return StudyLanguageCompiler.CompileToType(ast, AppDomain.CurrentDomain,
				new DynamicTypeIdentifier[] { new DynamicTypeIdentifier(typeof(StandardStudyFunctions)) }).ExtractType();
		}

		/// <summary>
		/// Sets the history each function needs, parents before inputs, and lists every function.
		/// </summary>
		private static void Prepare(VectorFunction f, ArrayList all)
		{
			if (all.Contains(f))
				return;
			all.Add(f);
			f.SetInputRequirements();
			foreach (VectorFunction input in f.InputFunctions)
				Prepare(input, all);
		}

		[Fact]
		public void MovingAverageStudyIsCompiledAndComputedOverBars()
		{
			Type study = Compile("vector Average(vector price, int period) = MA(price, period)");
			Closes closes = new Closes(new double[] { 10, 11, 12, 13, 14, 15 });
			VectorFunction average = (VectorFunction)study.GetMethod("Average").Invoke(null, new object[] { new ArrayList(), closes, 3 });

			ArrayList all = new ArrayList();
			Prepare(average, all);
			foreach (VectorFunction f in all)
				f.InitData();

			double[] expected = { 10, 10.5, 11, 12, 13, 14 };
			for (closes.Bar = 0; closes.Bar < expected.Length; closes.Bar++)
			{
				foreach (VectorFunction f in all)
					f.ScrollData();
				Assert.Equal(expected[closes.Bar], average[0], 10);
			}

			Assert.Throws<CompileException>(() => Compile("vector Average(vector price, int period) = MA(price)"));
			Assert.Throws<ParseException>(() => Compile("vector Average(vector price, int period) = MA(price, period"));
		}
	}
}
