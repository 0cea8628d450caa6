/*
 * Holds a strike value for an option symbol that is upper-cased with the invariant culture. A
 * strike built with a value is ready at once; one built without a value becomes ready when Value
 * is first set. Setting Value raises StatusChanged.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{

	
	public class ESignalStrike : IESignalStrike
	{
		private string mySymbolName;
		private double myValue;
		private bool myIsReady;
		
		public ESignalStrike(string optionSymName, double strike)
		{
			// A null symbol throws NullReferenceException here, as it does in the other
			// constructor.
			mySymbolName = optionSymName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			myValue = strike;
			myIsReady = true;
		}
		
		public ESignalStrike(string optionSymName)
		{
			mySymbolName = optionSymName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			myIsReady = false;
		}
		
		public virtual void Dispose()
		{
		}
		
		public virtual string Symbol
		{
			get
			{
				return mySymbolName;
			}
		}
		
		public virtual double Value
		{
			get
			{
				return myValue;
			}
			// Each set marks the strike ready and raises StatusChanged, even when the value is
			// unchanged.
			set
			{
				myValue = value;
				myIsReady = true;
				raise_StatusChanged(this, null);
			}
		}
		
		public virtual bool IsReady
		{
			get
			{
				return myIsReady;
			}
		}
		
		private void FireStatusChanged()
		{
			raise_StatusChanged(this, null);
		}
		
		public virtual event EventHandler StatusChanged;
		protected virtual void raise_StatusChanged(object i1, EventArgs i2)
		{
			if (StatusChanged != null)
				StatusChanged(i1, i2);
		}
	}
}
