/*
 * Keeps the ordered list of visual objects on a chart and invalidates the chart context when that
 * list changes. Objects implementing IPermanentObject survive ordinary removal; they are removed
 * and disposed only when removePermanentObjects is true. HitTest checks series before visual
 * objects. GetDataWindowData collects entries from series headers and then from visible objects of
 * each tool type in OSChartTools.AllWithInternalOnes. RemoveAllObjects sets myInternalRemove so
 * that the per-object removals skip invalidation and a single invalidation follows at the end.
 */
using System;
using System.Drawing;
using System.Collections;

namespace DalleZo.Avalanche.OptionSource {
	public class VisualObjectManager {
		//---------------------------------------------------------------------
		private IChartContext myChartContext;
		/// <summary>
		/// Entries stay in insertion order; AddVisualObject keeps out nulls and duplicates.
		/// </summary>
		private ArrayList myVisualObjects;

		//---------------------------------------------------------------------
		public VisualObjectManager(IChartContext chartContext) {
			myChartContext = chartContext;
			myVisualObjects = new ArrayList();
		}

		//---------------------------------------------------------------------
		public void AddVisualObject(IVisualObject obj) {
			// Adding null (a saved tool that could not be rebuilt) or a duplicate is ignored and does
			// not trigger a redraw.
			if (obj != null && !myVisualObjects.Contains(obj)) {
				myVisualObjects.Add(obj);
				
				myChartContext.InvalidateContext();
			}
		}

		//---------------------------------------------------------------------
		public void RemoveVisualObject(IVisualObject obj) {
			// The single-argument overload keeps permanent objects.
			RemoveVisualObject(obj, false);
		}
		
		//---------------------------------------------------------------------
		private bool myInternalRemove;
		
		//---------------------------------------------------------------------
		public void RemoveVisualObject(IVisualObject obj, bool removePermanentObjects) {
			// A permanent object removed without the flag stays in the list and is not disposed,
			// but the context is still invalidated below.
			if (removePermanentObjects || !(obj is IPermanentObject)) {
				myVisualObjects.Remove(obj);
			}
			
			// The object is disposed only when it is taken out of the list.
			if (obj is IDisposable && (removePermanentObjects || !(obj is IPermanentObject))) {
				((IDisposable) obj).Dispose();
			}
			
			// While RemoveAllObjects is running, the flag suppresses this invalidation so that one
			// call happens after the loop.
			if (!myInternalRemove) {
				myChartContext.InvalidateContext();
			}
		}

		//---------------------------------------------------------------------
		public object HitTest(Point pos) {
			// The Y coordinate is flipped to a distance from the plot area's bottom. For example,
			// a plot height of 300 and pos.Y of 50 give 250. A series match wins over any visual
			// object.
			IChartSeriesHeader series = myChartContext.SeriesHeadersManager.FindNearestSeries(new Point(pos.X, myChartContext.PlotArea.ClientSize.Height - pos.Y));
			if (series != null) {
				return series;
			}
		
			foreach (IVisualObject obj in myVisualObjects) {
				// Hidden objects are skipped, and the first hit in list order is returned.
				if (obj.Visible && obj.HitTest(pos)) {
					return obj;
				}
			}

			return null;
		}

		//---------------------------------------------------------------------
		public void RemoveAllObjects() {
			RemoveAllObjects(false);
		}

		//---------------------------------------------------------------------
		public void RemoveAllObjects(bool removePermanentObjects) {
			myInternalRemove = true;
		
			// The loop runs backwards so that removing entry i does not shift entries not yet
			// visited.
			for (int i = myVisualObjects.Count - 1; i >= 0; i--) {
				RemoveVisualObject((IVisualObject) myVisualObjects[i], removePermanentObjects);
			}
			
			// The flag is cleared here, and one redraw follows the bulk removal.
			myInternalRemove = false;
			myChartContext.InvalidateContext();
		}

		//---------------------------------------------------------------------
		public ArrayList GetVisualObjects(bool includePermanentObjects) {
			if (includePermanentObjects) {
				// This returns the manager's own list rather than a copy, so changes the caller
				// makes show up here.
				return myVisualObjects;
			}
		
			// A new list holding only non-permanent objects, in the original order.
			ArrayList plainList = new ArrayList();
			
			foreach (IVisualObject obj in myVisualObjects) {
				if (!(obj is IPermanentObject)) {
					plainList.Add(obj);
				}			
			}
			
			return plainList;
		}

		//---------------------------------------------------------------------
		public bool ContainsObjectType(Type type) {
			foreach (IVisualObject obj in myVisualObjects) {
				// The type match is exact, so subclasses of the given type do not count.
				if (obj.GetType() == type) {
					return true;
				}
			}
			
			return false;
		}

		//---------------------------------------------------------------------
		// Caution: Does not recurse nested complex objects
		public IVisualObject[] GetVisualObjects(Type type) {
			ArrayList objects = new ArrayList();
			
			foreach (IVisualObject obj in myVisualObjects) {
				if (obj.GetType() == type) {
					objects.Add(obj);
				}
			}
			
			// The same exact-type match as ContainsObjectType, returned as a typed array.
			return (IVisualObject[]) objects.ToArray(typeof(IVisualObject));
		}

		//---------------------------------------------------------------------
		public DataWindowData[] GetDataWindowData(double forXValue) {
			ArrayList dataWindowDataList = new ArrayList();
			
			// Series
			foreach (IChartSeriesHeader header in myChartContext.SeriesHeadersManager.GetSeriesHeaders()) {
				// Series headers contribute regardless of visibility, and their entries come
				// before any tool entries.
				if (header is IDataWindowDataProvider) {
					dataWindowDataList.Add(((IDataWindowDataProvider) header).GetDataWindowData(forXValue));
				}
			}
			
			// DrawingTools
			foreach (ChartToolInfo toolInfo in OSChartTools.AllWithInternalOnes) {
				IVisualObject[] objs = GetVisualObjects(toolInfo.ToolType);
				
				foreach (IVisualObject obj in objs) {
					// Hidden tools and tools that provide no data-window data are left out.
					if (obj.Visible && obj is IDataWindowDataProvider) {
						dataWindowDataList.Add(((IDataWindowDataProvider) obj).GetDataWindowData(forXValue));
					}
				}
			}
			
			return (DataWindowData[]) dataWindowDataList.ToArray(typeof(DataWindowData));
		}
	}	
}
