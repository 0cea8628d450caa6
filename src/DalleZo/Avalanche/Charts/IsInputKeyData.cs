/*
 * Wraps one boolean flag that starts false and changes only through Set and Clear.
 */
namespace DalleZo.Avalanche.Charts
{
	public struct IsInputKeyData
	{
		private bool myIsInputKey;
		public void Set()
		{
			myIsInputKey = true;
		}
		public void Clear()
		{
			myIsInputKey = false;
		}
		public bool Value
		{
			get
			{
				return myIsInputKey;
			}
		}
  }
}
