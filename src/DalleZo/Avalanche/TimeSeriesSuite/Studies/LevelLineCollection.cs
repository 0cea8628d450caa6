/*
 * Typed list of LevelLine objects on MyCollectionBase, with adding, lookup by position and by
 * name, plus a serialization constructor that hands off to the base.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    public class LevelLineCollection : MyCollectionBase
    {
        public LevelLineCollection()
        {
        }

        public LevelLineCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void Add(LevelLine f)
        {
            this.List.Add( f );
        }

        public LevelLine this[int index]
        {
            get
            {
                return (LevelLine)this.List[index];
            }
        }

        /// <summary>
        /// Returns the first line whose Name equals name exactly, comparing case-sensitively, or
        /// null when none matches.
        /// </summary>
        public LevelLine this[string name]
        {
            get
            {
                foreach (LevelLine levelLine in List)
                {
                    if (levelLine.Name == name)
                    {
                        return levelLine;
                    }
                }

                return null;
            }
        }
    }
}
