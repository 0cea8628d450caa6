/*
 * Typed list of Band objects on MyCollectionBase, with a deep-copying constructor, adding, lookup
 * by position and lookup by name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    public class BandCollection : MyCollectionBase
    {
        public BandCollection()
        {
        }

        /// <summary>
        /// Each band is copied through Band's copy constructor, so editing a band in the new
        /// collection leaves the source's band untouched.
        /// </summary>
        public BandCollection(BandCollection other)
        {
            foreach (Band b in other)
            {
                this.Add(new Band(b));
            }
        }

        public BandCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void Add(Band f)
        {
            this.List.Add(f);
        }

        public Band this[int index]
        {
            get
            {
                return (Band)this.List[index];
            }
        }

        /// <summary>
        /// A linear scan returns the first band whose Name equals name exactly (case-sensitive), or
        /// null; names set by the four-argument Band constructor are upper-case, so lookups must
        /// use that case to find them.
        /// </summary>
        public Band this[string name]
        {
            get
            {
                foreach (Band band in this.List)
                {
                    if (band.Name == name)
                    {
                        return band;
                    }
                }

                return null;
            }
        }
    }
}
