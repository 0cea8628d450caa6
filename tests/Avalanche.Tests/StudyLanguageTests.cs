/*
 * Compiles study-language source into types with the parser and compiler, then drives the
 * resulting vector functions bar by bar from a hand-fed input. Closes supplies that input, and
 * Prepare walks the function graph so that each function is set up once. Each computing test calls
 * InitData on every listed function, then for each bar sets Closes.Bar and calls ScrollData on all
 * of them before reading index 0. Plot compiles a template in two steps: its code first, then its
 * plot expression in a second class that references the first. Other tests check how a plot
 * definition is copied and how the template editor rejects an empty short name.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
			/// <summary>
			/// Starts at -1, and ComputeNext indexes the array with it, so a test must set it to a
			/// valid bar before any ScrollData makes a function compute.
			/// </summary>
			public int Bar = -1;

			public Closes(double[] closes)
			{
				myCloses = closes;
			}

			public override double ComputeNext(bool initial)
			{
				return myCloses[Bar];
			}

			/// <summary>
			/// Equality is by reference, so two Closes holding the same prices still count as
			/// different inputs.
			/// </summary>
			public override bool StructuralEquals(object o)
			{
				return o == this;
			}
		}

		private static Type Compile(string code)
		{
			AbstractSyntaxTree ast = StudyLanguageParser.ParseKnownClass(new ImprovedStringReader(code), Id("MyStudyClass1"), Locations);
			return StudyLanguageCompiler.CompileToType(ast, AppDomain.CurrentDomain,
				new DynamicTypeIdentifier[] { new DynamicTypeIdentifier(typeof(StandardStudyFunctions)) }).ExtractType();
		}

		/// <summary>
		/// Sets the history each function needs, parents before inputs, and lists every function.
		/// </summary>
		private static void Prepare(VectorFunction f, ArrayList all)
		{
			// A function reached along two paths is added only once; the list also drives InitData
			// and ScrollData, so a duplicate entry would be scrolled twice per bar.
			if (all.Contains(f))
				return;
			all.Add(f);
			// Called on the function before its inputs are visited, which gives the
			// parents-before-inputs order.
			f.SetInputRequirements();
			foreach (VectorFunction input in f.InputFunctions)
				Prepare(input, all);
		}

		private static SourceLocationExtractor Locations = new SourceLocationExtractor(ImprovedStringReader.ExtractLocation);

		private static Identifier Id(string name)
		{
			return new Identifier(name, new DummySourceLocation());
		}

		/// <summary>
		/// Compiles the template as the study's data source does: its code as one class, then its
		/// plot over the parameters InputField, Period and TP in a class that sees the first.
		/// </summary>
		private static VectorFunction Plot(StudyTemplate5 template, Closes input, int period, int tp)
		{
			AbstractSyntaxTree code = StudyLanguageParser.ParseKnownClass(new ImprovedStringReader(template.StudyCode), Id("MyStudyClass1"), Locations);
			StudyLanguageParser.TransformThis0(code);
			DynamicTypeIdentifier standard = new DynamicTypeIdentifier(typeof(StandardStudyFunctions));
			// The study's class is compiled first because the plot class below is compiled against
			// it as well as the standard functions.
			DynamicTypeIdentifier study = StudyLanguageCompiler.CompileToType(code, AppDomain.CurrentDomain, new DynamicTypeIdentifier[] { standard });

			ParameterCollection args = new ParameterCollection();
			args.Add(new Parameter(Id("vector"), Id("InputField"), (Expression)null));
			args.Add(new Parameter(Id("int"), Id("Period"), (Expression)null));
			args.Add(new Parameter(Id("int"), Id("TP"), (Expression)null));
			AbstractSyntaxTree plots = new AbstractSyntaxTree();
			plots.ClassName = Id("MyStudyClass2");
			plots.Functions.Add(new Function(new FunctionAttributes(), Id("vector"), Id("Plot.0"), args,
				StudyLanguageParser.ParseExpression(new ImprovedStringReader(template.Plots[0].Expression), Locations)));
			Type plotClass = StudyLanguageCompiler.CompileToType(plots, AppDomain.CurrentDomain, new DynamicTypeIdentifier[] { study, standard }).ExtractType();
			// The arguments follow the order of the parameters added to args: a fresh list, then
			// InputField, Period and TP.
			return (VectorFunction)plotClass.GetMethod("Plot.0").Invoke(null, new object[] { new ArrayList(), input, period, tp });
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

			// With period 3, early bars average only what exists: bar 1 gives (10+11)/2 = 10.5,
			// bar 2 gives (10+11+12)/3 = 11, and bar 3 gives (11+12+13)/3 = 12.
			double[] expected = { 10, 10.5, 11, 12, 13, 14 };
			for (closes.Bar = 0; closes.Bar < expected.Length; closes.Bar++)
			{
				foreach (VectorFunction f in all)
					f.ScrollData();
				Assert.Equal(expected[closes.Bar], average[0], 10);
			}

			// Leaving out MA's period argument fails at compile time, while the unclosed
			// parenthesis fails earlier, in parsing.
			Assert.Throws<CompileException>(() => Compile("vector Average(vector price, int period) = MA(price)"));
			Assert.Throws<ParseException>(() => Compile("vector Average(vector price, int period) = MA(price, period"));
		}

		[Fact]
		public void AnIntegerPowerWithANegativeResultRoundsToTheNearestInteger()
		{
			// a ^ 3 is computed when the study runs, (-2) ^ 3 is folded when it is compiled.
			Type study = Compile("int Cube(int a) = a ^ 3\nint CubeOfMinusTwo() = (-2) ^ 3");
			Assert.Equal(-8, study.GetMethod("Cube").Invoke(null, new object[] { -2 }));
			Assert.Equal(-8, study.GetMethod("CubeOfMinusTwo").Invoke(null, null));
		}

		[Fact]
		public void HistoricVolatilityIsTheAnnualisedDeviationOfTheLastLogReturns()
		{
			StudyTemplate5 template = HistoricVolatility.GetStudyTemplate();
			double[] prices = { 100, 102, 101, 104, 103, 105 };
			Closes closes = new Closes(prices);
			VectorFunction hv = Plot(template, closes, 3, 252);
			ArrayList all = new ArrayList();
			Prepare(hv, all);
			foreach (VectorFunction f in all)
				f.InitData();

			for (closes.Bar = 0; closes.Bar < prices.Length; closes.Bar++)
			{
				foreach (VectorFunction f in all)
					f.ScrollData();
				// the sample deviation of the (up to) three last log returns, times sqrt(252), in percent
				double[] returns = Enumerable.Range(Math.Max(1, closes.Bar - 2), Math.Min(closes.Bar, 3))
					.Select(i => Math.Log(prices[i] / prices[i - 1])).ToArray();
				// A sample deviation needs at least two returns, so bars 0 and 1 must produce NaN.
				if (returns.Length < 2)
				{
					Assert.True(double.IsNaN(hv[0]));
					continue;
				}
				double mean = returns.Average();
				// Sum of squared deviations divided by n−1, scaled by the 252 passed as TP,
				// square-rooted and expressed in percent.
				double expected = Math.Sqrt(returns.Sum(r => (r - mean) * (r - mean)) / (returns.Length - 1) * 252) * 100;
				Assert.Equal(expected, hv[0], 8);
			}
		}

		[Fact]
		public void ACopiedLinePlotKeepsItsWidthAndDashStyle()
		{
			// The template editor edits such a copy, and its OK copies it back into the template.
			PlotDefinitionCollection plots = new PlotDefinitionCollection();
			plots.Add(new LineLikePlotDefinition("Plot1", "MA (InputField, Period)", PlotType.Line, Color.Red, 3, DashStyle.Dot));
			LineLikePlotDefinition copy = Assert.IsType<LineLikePlotDefinition>(new PlotDefinitionCollection(plots)[0]);
			Assert.NotSame(plots[0], copy);
			// The copy's name comes back upper-cased.
			Assert.Equal("PLOT1", copy.Name);
			Assert.Equal(3, copy.PenWidth);
			Assert.Equal(DashStyle.Dot, copy.PenDashStyle);
		}

		[Fact]
		public void TheTemplateEditorRefusesAnEmptyShortNameWithItsMessage()
		{
			StudyTemplate5 template = SomeStudyTemplates.CreateMovingAverageTemplate();
			using (StudyTemplateEditor editor = new StudyTemplateEditor(template))
			{
				TextBox shortName = Dialogs.Descendants(editor).OfType<TextBox>().Single(t => t.Name == "myShortName");
				ErrorProvider errors = (ErrorProvider)typeof(StudyTemplateEditor).GetField("myErrorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
				int answers = 0;
				string error = null;
				// OK with an empty short name; then, in the editor still open, Cancel. (Under Mono a
				// modal loop now and then ends before the first answer; the editor is shown again then.)
				Dialogs.Answering(() => { for (int i = 0; i < 3 && answers == 0; i++) editor.ShowDialog(); }, dialog =>
				{
					// Only the editor is answered; any other modal window that opens is left
					// alone.
					if (dialog != editor)
						return;
					// The first answer clears the short name and presses OK. Later ticks read the
					// error once and cancel, and the null check stops them from clicking Cancel
					// again.
					if (answers++ == 0)
					{
						shortName.Text = "";
						Dialogs.Descendants(editor).OfType<Button>().Single(b => b.Name == "myOkButton").PerformClick();
					}
					else if (error == null)
					{
						error = errors.GetError(shortName);
						Dialogs.Descendants(editor).OfType<Button>().Single(b => b.Name == "myCancelButton").PerformClick();
					}
				});
				Assert.Equal("Short name cannot be an empty string.", error);
				// Cancelling after the rejected OK leaves the template's short name as it was.
				Assert.Equal("MA", template.ShortName);
			}
		}
	}
}
