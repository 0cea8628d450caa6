using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Text;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Utility
{
	/// <summary>
	/// The status of several sources taken together: Error when any source is in error, else
	/// Downloading when any is downloading, else Ok (also when there are no sources). The
	/// description is that of the sources holding the combined code. StatusChangedEvent is raised
	/// whenever a source is added or removed or reports a change.
	/// </summary>
	[Serializable]
	public class CompositeStatus : StatusSource, IDeserializationCallback
	{
		private ArrayList mySources = new ArrayList();

		[NonSerializedEvent]
		public event StatusChanged StatusChangedEvent;

		public CompositeStatus()
		{
		}

		/// <summary>
		/// Adds the sources; null entries are skipped. A source added twice counts twice.
		/// </summary>
		public void Add(params StatusSource[] sources)
		{
			foreach (StatusSource s in sources)
			{
				if (s == null)
					continue;
				mySources.Add(s);
				s.StatusChangedEvent += OnSourceStatusChanged;
			}
			FireStatusChanged();
		}

		/// <summary>
		/// Removes one occurrence of each source; sources that are not held are ignored.
		/// </summary>
		public void Remove(params StatusSource[] sources)
		{
			foreach (StatusSource s in sources)
			{
				if (s == null || !mySources.Contains(s))
					continue;
				mySources.Remove(s);
				s.StatusChangedEvent -= OnSourceStatusChanged;
			}
			FireStatusChanged();
		}

		public void RemoveAll()
		{
			foreach (StatusSource s in mySources)
			{
				s.StatusChangedEvent -= OnSourceStatusChanged;
			}
			mySources.Clear();
			FireStatusChanged();
		}

		/// <summary>
		/// True when at least one source has the given code.
		/// </summary>
		public bool Contains(StatusCode code)
		{
			foreach (StatusSource s in mySources)
			{
				if (s.StatusCode == code)
					return true;
			}
			return false;
		}

		public StatusCode StatusCode
		{
			get
			{
				if (Contains(StatusCode.Error))
					return StatusCode.Error;
				if (Contains(StatusCode.Downloading))
					return StatusCode.Downloading;
				return StatusCode.Ok;
			}
		}

		/// <summary>
		/// The distinct descriptions of the sources that hold the combined code, one a line.
		/// </summary>
		public StatusDescription StatusDescription
		{
			get
			{
				StatusCode code = StatusCode;
				if (code == StatusCode.Ok)
					return new SimpleStatusDescription(StatusCode.Ok);
				StringBuilder sb = new StringBuilder();
				ArrayList seen = new ArrayList();
				foreach (StatusSource s in mySources)
				{
					if (s.StatusCode != code || s.StatusDescription == null)
						continue;
					string text = s.StatusDescription.ToString();
					if (text == null || text.Length == 0 || seen.Contains(text))
						continue;
					seen.Add(text);
					if (sb.Length > 0)
						sb.Append(Environment.NewLine);
					sb.Append(text);
				}
				if (sb.Length == 0)
					return new SimpleStatusDescription(code);
				return new SimpleStatusDescription(sb.ToString());
			}
		}

		public void OnDeserialization(object sender)
		{
			OnDeserializationImpl();
		}

		/// <summary>
		/// Event subscriptions are not serialized, so the composite listens to its sources again.
		/// </summary>
		protected virtual void OnDeserializationImpl()
		{
			foreach (StatusSource s in mySources)
			{
				s.StatusChangedEvent += OnSourceStatusChanged;
			}
		}

		private void OnSourceStatusChanged(StatusSource source)
		{
			FireStatusChanged();
		}

		private void FireStatusChanged()
		{
			StatusChanged ev = StatusChangedEvent;
			if (ev != null)
				ev(this);
		}
	}
}
