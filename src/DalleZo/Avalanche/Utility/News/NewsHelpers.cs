using System;
using System.Collections;
using System.Collections.Specialized;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.Utility.News {
	public class NewsHelpers {
		// Services that hold fixed pages (fixed pages use W<page name>).
		// These are not shown as regular news services.
		private static string[] FIXED_PAGES_SVC_NAMES = new string[] { "WSN" };

		// Get the list of known StandardNewsService instances. Strips out the fixed
		// page services.
		public static StandardNewsService[] GetNewsServices(NewsServerInfo newsServerInfo) {
			return GetNewsServices(newsServerInfo, false);
		}

		// includeFixedPageServices = true to keep the fixed page services in the list
		public static StandardNewsService[] GetNewsServices(NewsServerInfo newsServerInfo, bool includeFixedPageServices) {
			DalleZo.Utility.Param.Check(newsServerInfo != null);

			// Early return on null
			if (newsServerInfo == null) {
				return new StandardNewsService[0];
			}

			// Create a list of service names to strip out
			StringCollection stripOutCollection = new StringCollection();
			if (!includeFixedPageServices) {
				foreach(string serviceName in FIXED_PAGES_SVC_NAMES) {
					stripOutCollection.Add(serviceName.Trim().ToUpper());
				}
			}

			// A null result for this attribute is allowed and yields an empty list.
			object[] serviceExts = newsServerInfo[StandardNewsAttributes.SERVICE_EXT];

			ArrayList resultsList = new ArrayList();
			if (serviceExts != null) {
				foreach(object o in serviceExts) {
					// The cast throws if any entry is not a StandardNewsService.
					StandardNewsService serviceExt = (StandardNewsService) o;

					// Strip out the names stored in stripOutCollection
					if (!stripOutCollection.Contains(serviceExt.Name.Trim().ToUpper())) {
						resultsList.Add(serviceExt);
					}
				}
			}

			return (StandardNewsService[]) resultsList.ToArray(typeof(StandardNewsService));
		}

		public static string[] GetNewsServiceNames(NewsServerInfo newsServerInfo) {
			return GetNewsServiceNames(newsServerInfo, false);
		}

		public static string[] GetNewsServiceNames(NewsServerInfo newsServerInfo, bool includeFixedPageServices) {
			ArrayList strings = new ArrayList();
			foreach(StandardNewsService svc in GetNewsServices(newsServerInfo, includeFixedPageServices)) {
				// Names are returned trimmed and in upper case, which can differ from svc.Name as
				// stored.
				strings.Add(svc.Name.Trim().ToUpper());
			}

			return (string[]) strings.ToArray(typeof(string));
		}
	}

}
