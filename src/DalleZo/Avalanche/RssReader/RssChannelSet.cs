/*
 * Keeps an ordered list of RSS channels for one RssManager, loads and saves it as "channel" XML
 * nodes, and hands out new channel ids above every id seen so far. All adds and removes go through
 * add and remove, which hook or unhook each channel's change events and raise Changed. Bulk
 * operations raise a nested block counter first, so only one Changed fires at the end. A change
 * inside any channel comes back out as ChannelChanged. Lookups filter the list by category id or
 * name and return fresh arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
    public class RssChannelSet : IDisposable 
    {
        public const string XML_NAME = "channels";
        
        /// <summary>
        /// Owner passed to every channel this set creates.
        /// </summary>
        private RssManager myParent;
        private ArrayList myChannelAL = new ArrayList();
        /// <summary>
        /// One above the highest channel id added so far; Add takes its id from here.
        /// </summary>
        private int myNextChannelId;
        
        public RssChannelSet(RssManager parent)
        {
            myParent = parent;
        }
        public RssChannelSet(RssManager parent, EasyXmlReader rd) 
        {
            myParent = parent;
            if (rd != null) {
                Read(rd);
            }
        }
        
        public void Dispose()
        {
            Clear();
        }
        
        /// <summary>
        /// Removes from the AsArray copy, because remove changes myChannelAL and enumerating the
        /// list itself while it shrinks would throw. The block stops each removal from firing, so
        /// exactly one Changed fires at the end.
        /// </summary>
        public void Clear()
        {
            blockChanged();
            foreach (RssChannel ch in AsArray) {
                remove(ch);
            }
            unblockChanged(true);
        }
        
        public int Count
        {
            get { return myChannelAL.Count; }
        }
        
        public bool Contains(RssChannel channel)
        {
            return (myChannelAL.Contains(channel));
        }
        
        /// <summary>
        /// The new id comes from getNextChannelId; add then calls updateNextChannelId, which leaves
        /// the counter above it.
        /// </summary>
        public RssChannel Add(RssChannelData udfData)
        {
            RssChannel ch = new RssChannel(myParent, getNextChannelId(), udfData, true);
            add(ch);
            return (ch);
        }
        
        public void Remove(RssChannel channel)
        {
            remove(channel);
        }
        
        /// <summary>
        /// The outer block keeps the count above zero when Clear unblocks, so neither Clear's event
        /// nor any per-channel add fires. For example, the count goes 0→1→2 in Clear, back to 1,
        /// and to 0 here, where the single Changed fires.
        /// </summary>
        public void Read(EasyXmlReader rd)
        {
            blockChanged();
            Clear();
            if (rd.BeginReadNode("channel")) {
                do {
                    // Each channel read here brings its own id; add raises myNextChannelId past
                    // it, so channels read with ids 3 and 7 make the next Add use 8.
                    RssChannel ch = new RssChannel(myParent, rd, true);
                    add(ch);
                } while (rd.NextNode("channel"));
                rd.EndReadNode();
            }
            unblockChanged(true);
        }
    
        public void Write(EasyXmlWriter wr)
        {
            // Only the header of each channel is written, inside one "channel" node per channel,
            // in list order.
            foreach (RssChannel ch in myChannelAL) {
                wr.BeginWriteNode("channel");
                ch.WriteHeader(wr);
                wr.EndWriteNode();
            }
        }

        public RssChannel this[int index]
        {
            get 
            {
                return (myChannelAL[index] as RssChannel);
            }
        }
        
        public void RefreshAll()
        {
            foreach (RssChannel ch in myChannelAL) {
                ch.Refresh();
            }
        }
    
        /// <summary>
        /// A new typed copy of the list on every get; changing the array does not change the set.
        /// </summary>
        public RssChannel[] AsArray 
        {
            get 
            {
                return ((RssChannel[]) myChannelAL.ToArray(typeof(RssChannel)));
            }
        }
    
        /// <summary>
        /// The All id returns every channel. The Unassigned id and 0 are treated alike, and either
        /// matches channels whose category id is 0 or Unassigned's id. Any other id needs an exact
        /// match.
        /// </summary>
        public RssChannel[] GetChannelsForCategoryId(int categoryId)
        {
            if (categoryId == RssCategory.All.Id) {
                return (AsArray);
            }
            if (categoryId == RssCategory.Unassigned.Id || categoryId == 0) {
                ArrayList selAL = new ArrayList();
                foreach (RssChannel ch in myChannelAL) {
                    if (ch.UdfCategoryId == 0 || ch.UdfCategoryId == RssCategory.Unassigned.Id) {
                        selAL.Add(ch);
                    }
                }
                return ((RssChannel[]) selAL.ToArray(typeof(RssChannel)));
            }
            else {
                ArrayList selAL = new ArrayList();
                foreach (RssChannel ch in myChannelAL) {
                    if (ch.UdfCategoryId == categoryId) {
                        selAL.Add(ch);
                    }
                }
                return ((RssChannel[]) selAL.ToArray(typeof(RssChannel)));
            }
        }
    
        /// <summary>
        /// Same selection as GetChannelsForCategoryId, except that named categories match on the
        /// channel's category name rather than its id.
        /// </summary>
        public RssChannel[] GetChannelsForCategoryName(string categoryName)
        {
            if (categoryName == RssCategory.All.Name) {
                return (AsArray);
            }
            if (categoryName == RssCategory.Unassigned.Name) {
                ArrayList selAL = new ArrayList();
                foreach (RssChannel ch in myChannelAL) {
                    if (ch.UdfCategoryId == 0 || ch.UdfCategoryId == RssCategory.Unassigned.Id) {
                        selAL.Add(ch);
                    }
                }
                return ((RssChannel[]) selAL.ToArray(typeof(RssChannel)));
            }
            else {
                ArrayList selAL = new ArrayList();
                foreach (RssChannel ch in myChannelAL) {
                    if (ch.UdfCategoryName == categoryName) {
                        selAL.Add(ch);
                    }
                }
                return ((RssChannel[]) selAL.ToArray(typeof(RssChannel)));
            }
        }
    
        /// <summary>
        /// Merges the items of every matching channel into one array, sorted with
        /// RssItem.TimeStampComparer rather than kept in channel order.
        /// </summary>
        public RssItem[] GetItemsForCategoryName(string categoryName)
        {
            ArrayList allAL = new ArrayList();
            RssChannel[] chArr = GetChannelsForCategoryName(categoryName);
            foreach (RssChannel ch in chArr) {
                allAL.AddRange(ch.Items);
            }
            allAL.Sort(RssItem.TimeStampComparer);
            return ((RssItem[]) allAL.ToArray(typeof(RssItem)));
        }
    
        private void add(RssChannel ch)
        {
            myChannelAL.Add(ch);
            updateNextChannelId(ch.Id);
            ch.Changed += new RssChannel.ChangedDelegate(ch_Changed);
            ch.ImageChanged  += new RssChannel.ChangedDelegate(ch_ImageChanged);
            fireChanged();
        }

        /// <summary>
        /// A new delegate for the same method and target compares equal to the one added, so these
        /// lines unhook the handlers attached in add. The channel is disposed here, so callers must
        /// not use it after Remove or Clear.
        /// </summary>
        private void remove(RssChannel ch) 
        {
            ch.Changed -= new RssChannel.ChangedDelegate(ch_Changed);
            ch.ImageChanged -= new RssChannel.ChangedDelegate(ch_ImageChanged);
            myChannelAL.Remove(ch);
            ch.Dispose();
            fireChanged();
        }
    
        /// <summary>
        /// Only ever raises the counter, so ids stay unique even when channels are read out of
        /// order.
        /// </summary>
        private void updateNextChannelId(int usedId)
        {
            if (usedId >= myNextChannelId) {
                myNextChannelId = usedId + 1;
            }
        }
        private int getNextChannelId()
        {
            return (myNextChannelId++);
        }
        
        /// <summary>
        /// When AutoReadNode returns null, a null reader is passed and the set starts empty instead
        /// of reading.
        /// </summary>
        public static RssChannelSet Parse(RssManager parent, EasyXmlReader rd)
        {
            using (IDisposable auto = rd.AutoReadNode(RssChannelSet.XML_NAME)) {
                RssChannelSet chSet = new RssChannelSet(parent, (auto != null) ? rd : null);
                return (chSet);
            }
        }
    
        /// <summary>
        /// A null set writes nothing, not even the "channels" node.
        /// </summary>
        public static void Write(EasyXmlWriter wr, RssChannelSet chSet)
        {
            if (chSet != null) {
                using (wr.AutoWriteNode(XML_NAME)) {
                    chSet.Write(wr);
                }
            }
        }

        public delegate void ChangedDelegate(RssChannelSet source);

        public event ChangedDelegate Changed;
        public event ChangedDelegate ChannelChanged;
        
        /// <summary>
        /// Suppressed while any block is open; ChannelChanged obeys the same counter.
        /// </summary>
        private void fireChanged()
        {
            if (Changed != null && myChangedBlockedCnt <= 0) {
                Changed(this);
            }
        }
        private void fireChannelChanged()
        {
            if (ChannelChanged != null && myChangedBlockedCnt <= 0) {
                ChannelChanged(this);
            }
        }
        
        /// <summary>
        /// Nesting depth of blockChanged calls; each must be matched by one unblockChanged.
        /// </summary>
        private int myChangedBlockedCnt;
        private void blockChanged()
        {
            myChangedBlockedCnt++;
        }
    
        private void unblockChanged(bool fire)
        {
            myChangedBlockedCnt--;
            if (fire) {
                fireChanged();
            }
        }

        private void ch_Changed(RssChannel source)
        {
            fireChannelChanged();
        }
        private void ch_ImageChanged(RssChannel source)
        {
            fireChannelChanged();
        }
        
        internal void PeriodicTask()
        {
            foreach (RssChannel ch in myChannelAL) {
                ch.PeriodicTask();
            }
        }
    } // class RssChannelSet
    
} // N.RssReader
