namespace DalleZo.Utility
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.Windows.Forms;

	/// <summary>
	/// Handles a plain command line argument. Returns true if the argument was accepted.
	/// </summary>
	public delegate bool ArgumentHandler(string argument);

	/// <summary>
	/// Handles a command line option that has a value. Returns true if the option was accepted.
	/// </summary>
	public delegate bool OptionAndValueHandler(string optionName, string optionValue);

	/// <summary>
	/// Handles a command line option without a value. Returns true if the option was accepted.
	/// </summary>
	public delegate bool OptionHandler(string optionName);

	/// <summary>
	/// Result of comparing a value to a target.
	/// </summary>
	public enum ComparisonResult
	{
		/// <summary>
		/// EqualToTarget is 0, so a default value reads as equal. Do not use this enum where an
		/// unset result must be told apart from equality.
		/// </summary>
		EqualToTarget,
		SmallerThanTarget,
		GreaterThanTarget,
		Exact = EqualToTarget,
		// The element lies left of (before) or right of (after) the target.
		Left = SmallerThanTarget,
		Right = GreaterThanTarget
	}

	/// <summary>
	/// Implemented by objects that need to finish their setup after deserialization.
	/// </summary>
	public interface DeserializationFinalizationPackage
	{
		void FinishDeserialization();
	}

	/// <summary>
	/// Target of calls made on a dynamic proxy.
	/// </summary>
	public delegate object DynamicProxyTarget(object proxy, MethodInfo method, object[] parameters);

	/// <summary>
	/// Notified about an exception.
	/// </summary>
	public delegate void ExceptionListener(Exception e);

	/// <summary>
	/// Replacement implementation of a method called on a proxy.
	/// </summary>
	public delegate object HijackedMethodImplementation(object realObject, object proxy, object[] parameters);

	/// <summary>
	/// Implemented by objects that can be loaded from and saved to a stream.
	/// </summary>
	public interface ILoadSave
	{
		/// <summary>
		/// Must read with the same formatter kind, in the same order, that Save wrote, or the
		/// stream will not line up.
		/// </summary>
		void Load(IFormatter formatter, Stream stream);

		void Save(IFormatter formatter, Stream stream);
	}

	/// <summary>
	/// A loadable and saveable object with a name.
	/// </summary>
	public interface INamedLoadSave : ILoadSave
	{
		string Name
		{
			get; set;
		}
	}

	/// <summary>
	/// An operator of an expression evaluator.
	/// </summary>
	public interface IOperator
	{
		int Priority
		{
			get;
		}

		/// <summary>
		/// Decides grouping between operators of equal Priority. A right-associative ^ groups 2^3^2
		/// as 2^(3^2) = 512, not (2^3)^2 = 64.
		/// </summary>
		bool IsRightAssociative
		{
			get;
		}

		bool Apply(Stack valueStack);
	}

	/// <summary>
	/// Evaluates a symbol of an expression.
	/// </summary>
	public interface ISymbolEvaluator
	{
		object Evaluate(string symbol);
	}

	/// <summary>
	/// Finds symbols at the start of a string.
	/// </summary>
	public interface ISymbolMatcher
	{
		/// <summary>
		/// Bounds how far FindLongestMatch needs to look. A symbol longer than this can never be
		/// matched.
		/// </summary>
		int MaxSymbolLength
		{
			get;
		}

		/// <summary>
		/// The longest match wins. With symbols "&lt;" and "&lt;=", the input "&lt;=3" yields
		/// "&lt;=", not "&lt;".
		/// </summary>
		string FindLongestMatch(string fromStr);
	}

	/// <summary>
	/// A value that signals its changes.
	/// </summary>
	public interface IValueWithEvent
	{
		event ValueChangedEventHandler ValueChangedEvent;

		/// <summary>
		/// Reset with ClearValueChangedFlag once the change has been handled, or the next check
		/// still reports it.
		/// </summary>
		bool IsValueChanged
		{
			get;
		}

		void ClearValueChangedFlag();

		IValueWithEvent Clone();
	}

	/// <summary>
	/// Fired when the value of an IValueWithEvent changes.
	/// </summary>
	public delegate void ValueChangedEventHandler(IValueWithEvent source);

	public delegate void LazyChangeEvent();

	public delegate object LazyResolver();

	/// <summary>
	/// Implemented by objects that can show a properties dialog.
	/// </summary>
	public interface ObjectWithAPropertiesDialog
	{
		ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument);
	}
}
