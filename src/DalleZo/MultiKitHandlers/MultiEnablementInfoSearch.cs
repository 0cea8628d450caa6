/*
 * Routes calls on the enablement-search facet across several kits. The static handler forwards
 * each reflected call to one kit, preferring one whose prefix is "ES". MultiEnablementsSearch
 * merges the searches of every kit that has the facet. It holds them in a CompositeStatus and
 * copies that status once it leaves Pending. On read, it joins their hits, drops referenced and
 * disabled entries, and sorts the rest by description. Disposing it unhooks and releases each
 * inner search.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.MultiKitHandlers {
  [MultiFacetHandlerClass(typeof(EnablementInfoSearchFacet))]
  public class MultiEnablementInfoSearch {
    [MultiFacetHandlerMethod(typeof(EnablementInfoSearchFacet))]
    public static object MultiEnablementInfoSearchFacetHandler(Kit[] kits, MethodInfo method, object[] parameters)
    {
        // The first pass looks only at a facet kit with prefix "ES". Only when none is found does
        // the second pass take the first facet kit in array order.
        foreach (Kit kit in kits)
        {
            if (kit is EnablementInfoSearchFacet && kit.KitPrefix == "ES")
            {
                return method.Invoke(kit, parameters);
            }
        }

        foreach (Kit kit in kits)
        {
            if (kit is EnablementInfoSearchFacet)
            {
                return method.Invoke(kit, parameters);
            }
        }

        // Reached when no kit has the facet, including when the kit array is empty.
        return null;
    }

    //#######################################################################

    internal class MultiEnablementsSearch : RefCountedStatusSource, LiveEnablementInfoSearch, IComparer {
        private LiveEnablementInfoSearch[] mySearches;
        private CompositeStatus myStatus;

        /// <summary>
        /// Starts as Pending with "Downloading". Each facet kit's search for the category is put
        /// both in the array and in the composite status, in kit order.
        /// </summary>
        public MultiEnablementsSearch(Kit[] kits, string category) : base(
            StatusCode.Pending, new SimpleStatusDescription("Downloading")) {
            ArrayList sources = new ArrayList();
            myStatus = new CompositeStatus();

            foreach (Kit kit in kits) {
                EnablementInfoSearchFacet facet = kit as EnablementInfoSearchFacet;
                if (facet != null) {
                    LiveEnablementInfoSearch search = facet.GetEnablementInfoSearchFor(category);
                    myStatus.Add(search);
                    sources.Add(search);
                }
            }
            mySearches = (LiveEnablementInfoSearch[])sources.ToArray(typeof(LiveEnablementInfoSearch));
            // The handler is added only after every search is in the composite. If the composite
            // is already settled here, its status is copied at once, since no later change may
            // come to do it.
            myStatus.StatusChangedEvent += new StatusChanged(OnStatusChanged);
            if (myStatus.StatusCode != StatusCode.Pending)
                SetStatus(myStatus.StatusCode, myStatus.StatusDescription);
        }

        public EnablementInfo[] Hits {
          get {
            // Until the composite is Ok, or after dispose has set the array to null, the result is
            // an empty array.
            if (myStatus.StatusCode != StatusCode.Ok || mySearches == null)
              return new EnablementInfo[0];
            
            ArrayList accumulator = new ArrayList();
            foreach(LiveEnablementInfoSearch s in mySearches)
              accumulator.AddRange (s.Hits);

            ArrayList srefs = new ArrayList();
            // A hit whose ID starts with "." points at the hit whose ID is the rest. The
            // pointed-at hit is marked for removal at its first position in the list, and the "."
            // hit stays. For example, with ".A" and "A" present, "A" is dropped and ".A" kept.
            foreach(EnablementInfo hit in accumulator)
              if (hit.ID.StartsWith(".")) {
                string refid = hit.ID.Substring(1);
                foreach(EnablementInfo hit2 in accumulator)
                  if (hit2.ID == refid && !srefs.Contains(accumulator.IndexOf(hit2)))
                    srefs.Add (accumulator.IndexOf(hit2));
              }
              
            // Indices are sorted and removed from the highest down so earlier removals do not
            // shift later ones. A hit referenced twice has its index listed only once.
            srefs.Sort();
            for (int i = srefs.Count-1; i >= 0; --i)
              accumulator.RemoveAt ((int)srefs[i]);
              
            // Disabled hits are removed after the reference pruning. Walking from the end keeps
            // the remaining indices valid.
            for (int i = accumulator.Count - 1; i >= 0; --i)
              if (! ((EnablementInfo)accumulator[i]).Enabled)
                accumulator.RemoveAt (i);
                
            // Uses the Compare method below, so hits come out in description order.
            accumulator.Sort(this);
              
            return (EnablementInfo[])accumulator.ToArray(typeof(EnablementInfo));
          }
        }

        /// <summary>
        /// Orders two hits by Description, ignoring case and using the invariant culture.
        /// </summary>
        public int Compare(Object x, Object y) {
          EnablementInfo enabx = x as EnablementInfo;
          EnablementInfo eniby= y as EnablementInfo;
          return string.Compare (enabx.Description, eniby.Description, true, CultureInfo.InvariantCulture);
        }

        public void CancelSearch() {
            foreach (LiveEnablementInfoSearch search in mySearches) {
                search.CancelSearch();
            }
        }

        /// <summary>
        /// Each search leaves the composite before its reference is released. Setting the array to
        /// null afterwards makes Hits return empty and OnStatusChanged ignore later events.
        /// </summary>
        protected override void dispose() {
            foreach (LiveEnablementInfoSearch search in mySearches) {
                myStatus.Remove(search);
                search.DecrementRefCount();
            }
            mySearches = null;
        }

        /// <summary>
        /// Passes the composite status on only when it is not Pending and the object has not been
        /// disposed.
        /// </summary>
        private void OnStatusChanged(StatusSource source)
        {
            if (mySearches == null || myStatus.StatusCode == StatusCode.Pending)
            {
                return;
            }

            SetStatus(myStatus.StatusCode, myStatus.StatusDescription);
        }
    }
  }
}
