/*
 * A single shared instance holds the category set and the channel set. It loads both from a file
 * in RssFolder, and if that file is missing or empty it falls back to downloading the XML from
 * DefaultInitializationUrl. Events from the two sets only set flags in one shared
 * ChangedEventArgs. A one-second timer runs the channels' periodic work, and only when a flag is
 * set does it raise Changed once with the gathered flags, clear them and save the file. Dispose
 * saves, stops the timer and disposes the channels.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.RssReader
{
    public class RssManager : IDisposable
    {
        private const string FILE_NAME = "RssManager.xml";
        
        private RssCategorySet myCategories;
        private RssChannelSet myChannels;

        /// <summary>
        /// Three flags that tell listeners which kinds of change happened since the last timer
        /// tick.
        /// </summary>
        public class ChangedEventArgs 
        {
            public bool CategorySetChanged;
            public bool ChannelSetChanged;
            public bool ChannelChanged;
            
            public ChangedEventArgs() 
            {
                Clear();
            }
            public ChangedEventArgs(bool catSetChg, bool chSetChg, bool chChg)
            {
                CategorySetChanged = catSetChg;
                ChannelSetChanged = chSetChg;
                ChannelChanged = chChg;
            }
            public bool IsSet
            {
                get { return CategorySetChanged || ChannelSetChanged || ChannelChanged; }
            }
            public bool IsEmpty
            {
                get { return !IsSet; }
            }
            public void Clear() 
            {
                CategorySetChanged = false;
                ChannelSetChanged = false;
                ChannelChanged = false;
            }
            public void SetAll()
            {
                CategorySetChanged = true;
                ChannelSetChanged = true;
                ChannelChanged = true;
            }
            /// <summary>
            /// OR-merge: a flag once set stays set until Clear. For example, {true,false,false}
            /// merged with {false,true,false} gives {true,true,false}.
            /// </summary>
            public void Aggregate(ChangedEventArgs other)
            {
                this.CategorySetChanged = this.CategorySetChanged || other.CategorySetChanged;
                this.ChannelSetChanged = this.ChannelSetChanged || other.ChannelSetChanged;
                this.ChannelChanged = this.ChannelChanged || other.ChannelChanged;
            }
            /// <summary>
            /// The same OR-merge as above, with the other side passed as three booleans.
            /// </summary>
            public void Aggregate(bool catSetChg, bool chSetChg, bool chChg)
            {
                this.CategorySetChanged = (this.CategorySetChanged) ? true : catSetChg;
                this.ChannelSetChanged = (this.ChannelSetChanged) ? true : chSetChg;
                this.ChannelChanged = (this.ChannelChanged) ? true : chChg;
            }
        } // class ChangedEventArgs
        /// <summary>
        /// Shared accumulator that the set event handlers write into and myTimer_Tick reads and
        /// clears.
        /// </summary>
        private ChangedEventArgs myChangeArgs = new ChangedEventArgs();
        
        public delegate void ChangedDelegate(RssManager source, ChangedEventArgs ea);
        public event ChangedDelegate Changed;
        
        /// <summary>
        /// Private, so the only way to create a manager is Instance.
        /// </summary>
        private RssManager(string initialUrl) 
        {
            string xml = RssFolder.Load(FILE_NAME);
            if (xml == null || xml.Length == 0) {
                if (initialUrl != null) {
                    string errorText;
                    // Only tried when the local file yielded nothing and a URL was given, with
                    // 7000 passed as the download's time limit. On failure the error text is kept
                    // for DefaultInitializationErrorText, and xml stays null, so both sets start
                    // empty.
                    xml = SimpleTextHttpDownloader.DownloadText(initialUrl, 7000, out errorText);
                    if (xml == null) {
                        ourDefaultInitializationErrorText = "Error downloading " + initialUrl + "\n" + errorText;
                    }
                }
            }
            if (xml != null) {
                EasyXmlReader rd = EasyXmlReader.FromXml(xml);
                // The file is one "rss" node holding the categories node and then the channels
                // node, the order Save writes them in.
                rd.BeginReadNode("rss");
                myCategories = RssCategorySet.Parse(rd);
                myChannels = RssChannelSet.Parse(this, rd);
                rd.EndReadNode();
            }
            else {
                myCategories = new RssCategorySet();
                myChannels = new RssChannelSet(this);
            }
            // Handlers are attached only after loading, so events raised while parsing set no
            // flags and the first tick does not resave unchanged data.
            myCategories.Changed += new RssCategorySet.ChangedDelegate(myCategories_Changed);
            myChannels.Changed += new RssChannelSet.ChangedDelegate(myChannels_Changed);
            myChannels.ChannelChanged += new RssChannelSet.ChangedDelegate(myChannels_ChannelChanged);
            
            myTimer = new CommonTimer(1000);
            myTimer.Tick += new EventHandler(myTimer_Tick);
            myTimer.Start();
            
            RefreshAll();
        }
        
        /// <summary>
        /// Read by Instance only when it first creates the manager, so it must be set before that
        /// first access.
        /// </summary>
        public static string DefaultInitializationUrl;
        private static string ourDefaultInitializationErrorText;
        public static string DefaultInitializationErrorText 
        {
            get { return ourDefaultInitializationErrorText; }
        }
        
        private static RssManager ourInstance;
        public static RssManager Instance 
        {
            get 
            {
                if (ourInstance == null) {
                    ourInstance = new RssManager(DefaultInitializationUrl);
                }
                return (ourInstance);
            }
        }
        
        /// <summary>
        /// Saves before anything is torn down. The last PeriodicTask runs before the channels are
        /// disposed, but flags gathered since the last tick are not raised as Changed.
        /// </summary>
        public void Dispose()
        {
            Save();
            if (myTimer != null) {
                myTimer.Tick -= new EventHandler(myTimer_Tick);
                myTimer.Stop();
                myTimer.Dispose();
                myTimer = null;
            }
            if (myChannels != null) {
                myChannels.PeriodicTask();
                myChannels.Dispose();
                myChannels = null;
            }
        }
        
        public void RefreshAll()
        {
            if (myChannels != null) myChannels.RefreshAll();
        }
        
        /// <summary>
        /// Selection goes by the category's name through GetChannelsForCategoryName, so the All and
        /// Unassigned names pick their special sets.
        /// </summary>
        public void RefreshCategory(RssCategory cat)
        {
            foreach (RssChannel ch in GetChannelsForCategory(cat)) {
                ch.Refresh();
            }
        }
        
        public void RefreshChannel(RssChannel ch)
        {
            ch.Refresh();
        }
        
        public RssCategorySet Categories
        {
            get { return myCategories; }
        }
        
        public RssCategory[] GetCategories(bool includeUnassigned, bool includeAll)
        {
            return (myCategories.GetAsArray(includeUnassigned, includeAll));
        }
        
        public RssChannelSet Channels
        {
            get { return myChannels; }
        }
        
        public RssChannel[] GetChannelsForCategory(RssCategory category)
        {
            return (myChannels.GetChannelsForCategoryName(category.Name));
        }
        
        public RssItem[] GetItemsForCategory(RssCategory category)
        {
            return (myChannels.GetItemsForCategoryName(category.Name));
        }
        
        public void AddNewCategory(RssCategory cat)
        {
            Categories.AddNew(cat);
        }
        
        /// <summary>
        /// Channels of the deleted category are set to id 0 first, and RssChannelSet counts 0 as
        /// Unassigned, so they stay reachable after the category is gone.
        /// </summary>
        public void DeleteCategory(RssCategory cat)
        {
            foreach (RssChannel ch in GetChannelsForCategory(cat)) {
                ch.UdfCategoryId = 0;
            }
            Categories.Delete(cat.Id);
        }
        
        /// <summary>
        /// Only next is passed on; Categories.Update works from its contents.
        /// </summary>
        public void ReplaceCategory(RssCategory prev, RssCategory next)
        {
            Categories.Update(next);
        }
        
        public RssChannel AddNewChannel(RssChannelData udfData)
        {
            return Channels.Add(udfData);
        }
        
        public void DeleteChannel(RssChannel channel)
        {
            Channels.Remove(channel);
        }
        
        
        /// <summary>
        /// Each handler sets just its own flag; no event leaves the manager until the next tick.
        /// </summary>
        private void myCategories_Changed(RssCategorySet source)
        {
            myChangeArgs.Aggregate(true, false, false);
        }
        
        private void myChannels_Changed(RssChannelSet source)
        {
            myChangeArgs.Aggregate(false, true, false);
        }
        private void myChannels_ChannelChanged(RssChannelSet source)
        {
            myChangeArgs.Aggregate(false, false, true);
        }
        

        /// <summary>
        /// Writes the categories node and then the channels node inside "rss". A null set is left
        /// out, and RssChannelSet.Write also writes nothing for null.
        /// </summary>
        private void Save()
        {
            EasyXmlWriter wr = new EasyXmlWriter();
            wr.BeginWriteNode("rss");
            if (myCategories != null) {
                RssCategorySet.Write(wr, myCategories);
            }
            if (myChannels != null) {
                RssChannelSet.Write(wr, myChannels);
            }
            wr.EndWriteNode();
            RssFolder.Save(wr.Xml, FILE_NAME);
        }
        private void Read(EasyXmlReader rd) 
        {
        }
        private void Write(EasyXmlWriter wr) 
        {
        }
        
        /// <summary>
        /// Batches changes: however many events arrive within a second, listeners get at most one
        /// Changed per tick. The same args object is cleared right after the event returns, so a
        /// handler that needs the flags later must copy them. Save runs only on ticks where
        /// something changed.
        /// </summary>
        private void myTimer_Tick(object sender, EventArgs e)
        {
            myChannels.PeriodicTask();
            if (! myChangeArgs.IsEmpty) {
                if (Changed != null) Changed(this, myChangeArgs);
                myChangeArgs.Clear();
                Save();
            }
        }
        private CommonTimer myTimer;
    } // class RssManager
    
} // N.RssReader
