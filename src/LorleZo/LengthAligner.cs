using System;
using System.Collections;
using System.Collections.Generic;

namespace LorleZo
{
    /// <summary>
    /// A simple class that helps to align the positions of a list of alignable lengths
    ///	within a predefined length.
    /// </summary>
    /// <remarks>
    /// 	<para>The class contains an ordered list of alignable lengths and a desired
    ///	alignment. Each one of the alignable lengths has a predefined length that can
    ///	change overtime. Changes in the minimal and optimal lengths of the alignable
    ///	lengths will cause automatic aligning to take place. Also, changes in the entire
    ///	length of the class can cause an automatic aligning to take place. The aligning
    ///	process is the calculation of the positions of all of the alignable lengths in the
    ///	class (by setting the value of the Position property) according to the desired
    ///	alignment, so that the elements of the list will fit the entire length of the
    ///	class. The class also has the ability to automatically fit the alignable lengths
    ///	to the length of the class, and keep them in the optimal lengths. When possible,
    ///	elements will not be shrinked under their minimal lengths, or stretched past their
    ///	optimal lengths (unless they do not have an optimal length). The normal way of
    ///	using this class is to setup the items, the desired alignment, and the total
    ///	length, and then to access the Position property value of each alignable length.
    ///	In order to assist the process, the class exposes a collection-like property and
    ///	functions.</para>
    /// 	<para>Think of this class as a container of items with their own positions.
    ///	Each item has a minimal, optimal and current length, and the container itself has
    ///	a total length. Containing a number of items that are all aligned within the
    ///	container space, the container itself can be aligned within another container.
    ///	The items length (and their minimal and optimal lengths) are considered to be
    ///	their total length they should take. In other words, decision about the size
    ///	component of each item is postpond, to see wile in the Aligner class it self.
    ///	This class is thought to allow positioning an element inside a container (or to
    ///	align the contained element) in a nice and convenient way.</para>
    ///	<para>In this version the class does not support the possibility of items that
    ///	overlap each other. Also, there is no support for custom aligning (individual
    ///	location of each item, not from the begining of the alignment space, or from the
    ///	other side.</para>
    /// </remarks>
    public class LengthAligner : IAlignableLength
    {
        #region Private Members

        // A collection of alignable items, each with a position, length,
        // and min and optimal lengths.
        private AlignableLengthCollection myItems =
            new AlignableLengthCollection();

        // The class total length and original position.
        private int myLength;
        /// <summary>
        /// Item positions are always laid out from 0, so this value only marks where the aligner
        /// itself sits and is never added to an item's Position.
        /// </summary>
        private int myPosition;

        // A boolean flag that indicates whether the class should try to shrink
        // or stretch its elements in order to give them their optimal length.
        private bool myAutoFit;

        // A boolean flag that indicates whether the items should be normalized
        // proportionally.
        private bool myUseProportionalResizing;

        // The class default alignment.
        private EAlignment myAlignment;

        // A Hashtable of the original proportion of each element.
        private AlignableLengthToIntMap mySavedWeights =
            new AlignableLengthToIntMap();

        // We cache our previous AlignDefinition information and use it to fire 
        // events.
        private int mySavedMinimalLength;
        /// <summary>
        /// Together with mySavedMinimalLength and mySavedIsLimited, this holds the last values
        /// reported through AlignDefinitionChanged. They start as 0, 0 and true, which matches an
        /// empty aligner, so the first real change is the first one reported.
        /// </summary>
        private int mySavedOptimalLength;
        private bool mySavedIsLimited = true;

        #endregion

        #region CTor

        ///	<summary>
        /// Initializes a new instance of the class with a total length of 0.
        ///	</summary>
        public LengthAligner()
        {
            myLength = 0;
        }

        /// <summary>
        /// Initializes a new instance of the class with a total length of 
        /// initialLength.
        /// </summary>
        /// <param name="initialLength">
        /// An integer representing the total initial length of the class.
        /// </param>
        public LengthAligner(int initialLength)
        {
            myLength = initialLength;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the location of the LengthAligner.
        /// </summary>
        /// <value>
        /// An integer representing the location of the LengthAligner.
        /// </value>
        public int Position
        {
            // Changing the position re-runs AlignPositions. The items' positions do not depend on
            // it, so they come out the same.
            get { return myPosition; }
            set
            {
                if (value != myPosition)
                {
                    // Only if the location is different then the current one.
                    myPosition = value;
                    AlignPositions();
                }
            }
        }

        /// <summary>
        /// Gets or sets the length of the LengthAligner.
        /// </summary>
        /// <value>
        /// An integer representing the new length. If AutoFit is True, aligning
        /// takes place immediatly to fill the new length.
        /// </value>
        /// <remarks>
        /// The length of the LengthAligner refers to the length that will be
        /// devided between the items it holds. This is NOT a "strict" length:
        /// Items will NOT be shrinked under their MinimalLength, or stretched
        /// more then their OptimalLength. If there is no empty space to increase
        /// the optimal length of any of the items, the aligned length (total 
        /// length of all the items) will be shorter then the tital length given
        /// to the LengthAligner by the Length property. Pay attention to the way
        /// aligning takes place, according to the AutoFit and the
        /// UseProportionalResizing properties values, and the way you actualy
        /// set the Length property. A caled to this property will always be
        /// followd by an aligning proccess, which is very expensive. In order
        /// to prevent unwanted aligning to take place, set the Length property
        /// with its final value.
        /// </remarks>
        public int Length
        {
            get { return myLength; }
            set
            {
                if (value != myLength)
                {
                    // Only if the length is different then the current one.
                    myLength = value;
                    // This goes through DoAlign rather than AlignPositions alone, so with AutoFit
                    // on the items are first resized to the new length and then positioned.
                    DoAlign();
                }
            }
        }

        /// <summary>
        /// Gets the total length of all of the elements according to their
        /// desired minimal lengths.
        /// </summary>
        /// <value>
        /// An integer representing the effectuate total minimal length.
        /// </value>
        public int MinimalLength
        {
            get { return SumMinimalLengths; }
        }

        /// <summary>
        /// Gets the total length of all of the elements according to their 
        /// desired optimal lengths. 
        /// </summary>
        /// <value>
        /// An integer representing the effectuate total optimal length.
        /// </value>
        public int OptimalLength
        {
            get { return SumOptimalLengths; }
        }

        /// <summary>
        /// Gets the length limitation of the class (if it is growable or not).
        /// </summary>
        /// <value>
        /// A boolean flag, where True means that no alignable length in the
        /// collection is growable, and False means that at least one alignable
        /// length in the collection is growable.
        /// </value>
        public bool IsLimited
        {
            // The aligner is limited only while none of its items can grow past its optimal
            // length. A single growable item makes the whole aligner growable.
            get { return !HasGrowableItem(); }
        }

        #endregion

        #region Events

        // Event fires when the LengthAligner has changed its MinimalLength,
        // OptimalLength or IsLimited properties.
        /// <summary>
        /// An event that fires when some of the properties that define the 
        /// alignment definition has changed (MinimalLength, OptimalLength or
        /// IsLimited)
        /// </summary>
        public event EventHandler AlignDefinitionChanged;

        #endregion

        #region Public Methods

        #region Alignment

        /// <summary>
        /// Gets the total length of all of the current items.
        /// </summary>
        /// <value>
        /// An integer representing the total length of all of the items.
        /// </value>
        public int UsedLength
        {
            get
            {
                int totalLength = 0;
                foreach (IAlignableLength item in myItems)
                {
                    totalLength += item.Length;
                }
                return (totalLength);
            }
        }

        /// <summary>
        /// Forces the alignment of the items from their head to fit the length
        /// of the LengthAligner. Also returnes a boolean indicating if the items
        /// fit the length or not.
        /// </summary>
        /// <returns>
        /// A boolean indicating whether the items were fit or not.
        /// </returns>
        public bool FitToLength()
        {
            // FitItemsInto returns the space it could not use. Zero means the items' lengths add
            // up exactly to Length; a positive value means they fell short and a negative one
            // means the minimal lengths overflowed it.
            bool fitted = FitItemsInto(myLength) == 0;
            AlignPositions();
            return fitted;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Autofit enabling.
        /// </summary>
        /// <value>
        /// A boolean flag indicating if the items should automatically be
        /// stretched or shrinked in order to fit the length of the LengthAligner.
        /// </value>
        public bool AutoFit
        {
            get { return (myAutoFit); }
            set
            {
                if (value != myAutoFit)
                {
                    myAutoFit = value;
                    // Turning AutoFit on fits the items at once. Turning it off leaves their
                    // current lengths as they are.
                    if (myAutoFit) FitToLength();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the proportional resizing is
        /// in use.
        /// </summary>
        /// <value>
        /// A boolean flag indicating whether proportional resizing is in use or
        /// not.
        /// </value>
        public bool UseProportionalResizing
        {
            get { return (myUseProportionalResizing); }
            set
            {
                if (value != myUseProportionalResizing)
                {
                    myUseProportionalResizing = value;
                    // The weights are the item lengths at the moment proportional resizing is
                    // switched on. Later scaling keeps these proportions, not the optimal lengths.
                    if (myUseProportionalResizing) SaveWeights();
                }
            }
        }

        /// <summary>
        /// Gets or sets the class alignment.
        /// </summary>
        /// <value>
        /// An EAlignment value representing the required class alignment.
        /// </value>
        /// <remarks>
        /// Changing the alignment to EAlignment.Justify may cause unwanted
        /// results if the class has only one item. Justifing is an operation
        /// that combines from of EAlignment.Near with EAlignment.Far, while the
        /// item is positioned in between.
        /// </remarks>
        public EAlignment Alignment
        {
            get { return (myAlignment); }
            set
            {
                if (value != myAlignment)
                {
                    myAlignment = value;
                    AlignPositions(myAlignment);
                }
            }
        }

        #endregion

        #region Items Collection-Like Methods and Properties

        /// <summary>
        /// Gets the number of elements in the items list.
        /// </summary>
        /// <value>
        /// An integer representing the number of elements in the list.
        /// </value>
        public int Count
        {
            get { return (myItems.Count); }
        }

        /// <summary>
        /// Gets the item at the specified position of the items list.
        /// </summary>
        /// <param name="index">
        /// The index of the demanded item.
        /// </param>
        /// <value>
        /// Returns an IAlignableLength at the specified index position.
        /// </value>
        public IAlignableLength this[int index]
        {
            get { return (myItems[index]); }
        }

        /// <summary>
        /// Gets the items array.
        /// </summary>
        /// <value>
        /// Returns an array of IAlignableLength that represents the items.
        /// </value>
        public IAlignableLength[] Items
        {
            get { return (myItems.ToArray()); }
        }

        /// <summary>
        /// Returns the item in the specified location.
        /// </summary>
        /// <param name="position">
        /// An integer representing the location within the alignment definition
        /// to search for an item in.
        /// </param>
        /// <returns>
        /// An IAlignableLength representing the item at the specified location,
        /// or null if no such item exists.
        /// </returns>
        public IAlignableLength ItemAtPosition(int position)
        {
            foreach (IAlignableLength item in myItems)
            {
                // Both ends are inclusive, so where one item ends and the next begins, the earlier
                // item in the list is returned.
                if (item.Position <= position &&
                    position <= item.Position + item.Length)
                    return (item);
            }
            return (null);
        }

        /// <summary>
        /// Adds an IAlignableLength item at the end of the items list.
        /// </summary>
        /// <param name="item">
        /// The IAlignableLength element to add.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the element has been added successfuly
        /// or not.
        /// </returns>
        public bool Add(IAlignableLength item)
        {
            return (Insert(myItems.Count, item));
        }

        /// <summary>
        /// Inserts an IAlignableLength item at the specified position of the
        /// items list.
        /// </summary>
        /// <param name="positionIndex">
        /// An integer representing the position to insert the item into.
        /// </param>
        /// <param name="item">
        /// The item to add.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the element has been added successfuly
        /// or not.
        /// </returns>
        public bool Insert(int positionIndex, IAlignableLength item)
        {
            // Insertion at Count is allowed, and it appends. Null items and items already present
            // are rejected without any change.
            bool validPositionIndex = (0 <= positionIndex &&
                positionIndex <= myItems.Count);
            bool validItem = (item != null);
            bool itemIsNotThere = !myItems.Contains(item);
            if (!(validPositionIndex && validItem && itemIsNotThere))
                return (false);

            // Prepare the item to fit the LengthAligner's properties.
            NormalizeLength(item);

            // Add the item to the collection with different ways of aligning.
            if (AutoFit)
            {
                if (UseProportionalResizing)
                {
                    // The existing items are first scaled into the space left over by the new
                    // item, and only then is the item inserted. If they could not give up all of
                    // that space, the result is nonzero and every item, including the new one, is
                    // scaled into the full length again.
                    int deltaLength = ScaleItemsInto(myLength - item.Length);
                    myItems.Insert(positionIndex, item);
                    if (deltaLength != 0) ScaleItemsInto(myLength);
                    // The weights are saved after the insert, so the new item takes part in later
                    // proportional scaling at its current length.
                    SaveWeights();
                }
                else
                {
                    // This is the same two-step order as the proportional branch. The other items
                    // are fitted into the remaining space, and everything is refitted only if some
                    // of it could not be used.
                    int deltaLength = FitItemsInto(myLength - item.Length);
                    myItems.Insert(positionIndex, item);
                    if (deltaLength != 0) FitItemsInto(myLength);
                }
            }
            else
            {
                myItems.Insert(positionIndex, item);
            }

            // Set up the new arrangment like the current alignment.
            AlignPositions();

            // Register to the new item's AlignDefinitionChanged Event. (need
            // support in inherited classes).
            item.AlignDefinitionChanged += ItemsAlignDefinitionChanged;

            // Return a boolean indication of being able to add the item, and
            // pay attention to AlignDefinitionChanged event.
            OnAlignDefinitionChanged();
            return (true);
        }

        /// <summary>
        /// Removes an IAlignableLength item from the items list.
        /// </summary>
        /// <param name="item">
        /// The element to remove from the items list.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the element has been removed successfuly
        /// or not.
        /// </returns>
        public bool Remove(IAlignableLength item)
        {
            bool canRemove = myItems.Contains(item);
            if (!canRemove) return (false);
            myItems.Remove(item);
            // The remaining items are realigned before the weights are saved again, so the saved
            // weights are the lengths after the removal has been absorbed.
            DoAlign();
            if (UseProportionalResizing) SaveWeights();

            // Return a boolean indication of being able to remove the item, and
            // pay attention to AlignDefinitionChanged event.
            OnAlignDefinitionChanged();
            return (true);
        }

        /// <summary>
        /// Removes the element at the specified position of the items list.
        /// </summary>
        /// <param name="positionIndex">
        /// An integer representing the index of the element to remove.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the element has been removed successfuly
        /// or not.
        /// </returns>
        public bool RemoveAt(int positionIndex)
        {
            bool canRemove = 0 <= positionIndex &&
                positionIndex < myItems.Count;
            if (!canRemove) return (false);
            myItems.RemoveAt(positionIndex);
            DoAlign();
            if (UseProportionalResizing) SaveWeights();

            // Return a boolean indication of being able to remove the item, and
            // pay attention to AlignDefinitionChanged event.
            OnAlignDefinitionChanged();
            return (true);
        }

        /// <summary>
        /// Moves an element by a desired increment within the items list.
        /// </summary>
        /// <param name="item">
        /// The element to move.
        /// </param>
        /// <param name="indexOffset">
        /// An integer indicating the desired increment to move the element at. 
        /// Positive values cause item to proceed, negative values cause the item
        /// to preceed. 0 causes no change.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the element has been moved successfuly
        /// or not.
        /// </returns>
        public bool MoveBy(IAlignableLength item, int indexOffset)
        {
            int srcIndex = myItems.IndexOf(item);
            // There is no check for a missing item here. IndexOf gives -1, MoveTo then rejects
            // that source index, and false is returned.
            int dstIndex = srcIndex + indexOffset;
            return (MoveTo(srcIndex, dstIndex));
        }

        /// <summary>
        /// Moves an element to a desired location within the items list.
        /// </summary>
        /// <param name="item">
        /// The item to move.
        /// </param>
        /// <param name="dstIndex">
        /// An integer representing the desired location of the item in the 
        /// collection.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the element has been moved successfuly
        /// or not.
        /// </returns>
        public bool MoveTo(IAlignableLength item, int dstIndex)
        {
            int srcIndex = myItems.IndexOf(item);
            return (MoveTo(srcIndex, dstIndex));
        }

        /// <summary>
        /// Moves an element to a desired location within the items list.
        /// </summary>
        /// <param name="srcIndex">
        /// An integer representing the current location of the item to move in 
        /// the collection.
        /// </param>
        /// <param name="dstIndex">
        /// An integer representing the desired location of the item in the 
        /// collection.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the element has been moved successfuly
        /// or not.
        /// </returns>
        public bool MoveTo(int srcIndex, int dstIndex)
        {
            bool validSourceIndex = (0 <= srcIndex && srcIndex < myItems.Count);
            bool validDestinationIndex = (0 <= dstIndex &&
                dstIndex < myItems.Count);
            bool validIndexes = (validSourceIndex && validDestinationIndex);
            if (!validIndexes) return (false);
            // Equal indexes count as success, and no realignment is done.
            if (srcIndex == dstIndex) return (true);

            // do actual moving
            IAlignableLength item = myItems[srcIndex];
            myItems.RemoveAt(srcIndex);
            // After RemoveAt, inserting at dstIndex places the item exactly at dstIndex. For 5
            // items with srcIndex 1 and dstIndex 3, the item ends up at index 3.
            myItems.Insert(dstIndex, item);

            // align again
            AlignPositions();
            if (UseProportionalResizing) SaveWeights();
            return (true);
        }

        /// <summary>
        /// Swaps the position of two items in the items list.
        /// </summary>
        /// <param name="item1">
        /// The first item.
        /// </param>
        /// <param name="item2">
        /// The second item.
        /// </param>
        /// <returns>
        /// A boolean indication of the swapping success.
        /// </returns>
        public bool Swap(IAlignableLength item1, IAlignableLength item2)
        {
            int index1 = myItems.IndexOf(item1);
            int index2 = myItems.IndexOf(item2);
            bool item1Valid = (0 <= index1 && index1 < myItems.Count);
            bool item2Valid = (0 <= index2 && index2 < myItems.Count);
            bool validItems = (item1Valid && item2Valid);
            if (!validItems) return (false);
            if (index1 == index2) return (true);

            // Do actual swapping
            int srcIndex = Math.Min(index1, index2);
            int middleIndex = Math.Max(index1, index2);
            IAlignableLength itemSrc =
                (index1 == srcIndex) ? item1 : item2;
            IAlignableLength itemMiddle =
                (index1 == middleIndex) ? item1 : item2;
            // The higher index is removed first so that srcIndex still points at the right
            // element. Inserting at srcIndex first then makes middleIndex valid again. For indexes
            // 1 and 3 in [a,b,c,d], the result is [a,d,c,b].
            myItems.RemoveAt(middleIndex);
            myItems.RemoveAt(srcIndex);
            myItems.Insert(srcIndex, itemMiddle);
            myItems.Insert(middleIndex, itemSrc);

            // align again
            AlignPositions();
            if (UseProportionalResizing) SaveWeights();
            return (true);
        }

        /// <summary>
        /// Sets the length of one of the items in the collection.
        /// </summary>
        /// <param name="item">
        /// The item to set the length of.
        /// </param>
        /// <param name="length">
        /// An integer representing the desired length to set on the item.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the length has been set successfuly or
        /// not. Will return false if the element wasn't found in the collection.
        /// </returns>
        public bool SetLength(IAlignableLength item, int length)
        {
            // Verify the item is in the collection.
            bool itemExists = myItems.Contains(item);
            if (!itemExists) return (false);

            // Set the items new length and check for a delta.
            int oldItemLength = item.Length;
            item.Length = length;
            NormalizeLength(item);
            int deltaLength = item.Length - oldItemLength;

            // Adjust the size of all items to fit the new collection length.
            if (AutoFit)
            {
                // With AutoFit on, only the items after this one absorb the change. Items before
                // it keep their lengths and positions.
                int index = myItems.IndexOf(item);
                if (UseProportionalResizing)
                {
                    // Craete a proportion map.
                    AlignableLengthToIntMap usedWeightMap =
                        new AlignableLengthToIntMap();

                    // Find the weights of all items to the right of the item
                    // to adjust.
                    for (int i = index + 1; i < myItems.Count; i++)
                    {
                        IAlignableLength itemX = myItems[i];
                        // The weights are the current lengths of the following items, not the
                        // saved weights. A longer neighbour therefore gives up or gains more.
                        usedWeightMap.Add(itemX, itemX.Length);
                    }

                    // scale again and calculate delta length
                    int adjustedDeltaLength =
                        ScaleItemsBy(-deltaLength, usedWeightMap);

                    // If there a unused remainder... solve it from the set item.
                    if (adjustedDeltaLength != 0)
                    {
                        // Whatever the following items could not absorb is taken back from the
                        // item itself, and then the item is clamped to its bounds again.
                        item.Length -= adjustedDeltaLength;
                        NormalizeLength(item);
                    }

                    // Save the new weights for future resizings.
                    SaveWeights();
                }
                else
                {
                    // Create a new collection for the rest of the items.
                    AlignableLengthCollection restItems = 
                        new AlignableLengthCollection();
                    // The target for the following items is their current total minus the item's
                    // growth. For example, if the item grew by 10 and they total 100, they are
                    // fitted into 90.
                    int restLength = -deltaLength;
                    for (int i = index + 1; i < myItems.Count; i++)
                    {
                        IAlignableLength itemX = myItems[i];
                        restItems.Add(itemX);
                        restLength += itemX.Length;
                    }

                    // Fit the rest of the items and recalculate delta length.
                    int adjustedDeltaLength = FitItemsInto(restLength, restItems);

                    // If there a unused remainder... solve it from the set item.
                    if (adjustedDeltaLength != 0)
                    {
                        item.Length += adjustedDeltaLength;
                        NormalizeLength(item);
                    }
                }
            }

            // align the new length settings
            AlignPositions();
            return (true);
        }

        /// <summary>
        /// Clears the items list.
        /// </summary>
        public void Clear()
        {
            myItems.Clear();
            // Clearing empties the saved weights too, so no removed item is kept in the weight
            // map.
            SaveWeights();
            OnAlignDefinitionChanged();
        }

        /// <summary>
        /// Returns the position of a specified item.
        /// </summary>
        /// <param name="item">
        /// The element to find the position of.
        /// </param>
        /// <returns>
        /// An integer representing the position of the specified element in the
        /// items list.
        /// </returns>
        public int IndexOf(IAlignableLength item)
        {
            return (myItems.IndexOf(item));
        }

        #endregion

        #region Snapshot

        /// <summary>
        /// Gets a snapshot to compare the final result of the aligned items with
        /// the original alignment.
        /// </summary>
        /// <returns>
        /// A LengthAligner.Snapshot type.
        /// </returns>
        public Snapshot CreateSnapshot() { return (new Snapshot(this)); }

        /// <summary>
        /// Compares the LengthAligner to a Snapshot taken before.
        /// </summary>
        /// <param name="snapshot">
        /// A snapshot taken previously.
        /// </param>
        /// <returns>
        /// A boolean indicating whether the LengthAligner is different from the
        /// Snapshot.
        /// </returns>
        public bool IsChanged(Snapshot snapshot)
        {
            // IsEqualTo builds a new snapshot of this aligner and compares item identity, order,
            // length and position.
            return (!snapshot.IsEqualTo(this));
        }

        /// <summary>
        /// Updates the snapshot to the current state of the LengthAligner.
        /// </summary>
        /// <param name="snapshot">
        /// The snapshot to update.
        /// </param>
        public void UpdateSnapshot(Snapshot snapshot)
        {
            snapshot.Update(this);
        }

        #endregion

        #endregion

        #region Private Methods

        #region Properties

        private int SumMinimalLengths
        {
            get
            {
                int totalLength = 0;
                foreach (IAlignableLength item in myItems)
                {
                    totalLength += item.MinimalLength;
                }
                return (totalLength);
            }
        }

        private int SumOptimalLengths
        {
            get
            {
                int totalLength = 0;
                foreach (IAlignableLength item in myItems)
                {
                    totalLength += item.OptimalLength;
                }
                return (totalLength);
            }
        }

        private int SumLengths
        {
            get
            {
                int totalLength = 0;
                foreach (IAlignableLength item in myItems)
                {
                    totalLength += item.Length;
                }
                return (totalLength);
            }
        }

        /// <summary>
        /// This walks the items only once, instead of summing through each property separately.
        /// </summary>
        private void Sum(out int minimalLengths, out int optimalLengths, out int curLengths)
        {
            minimalLengths = 0;
            optimalLengths = 0;
            curLengths = 0;

            foreach (IAlignableLength item in myItems)
            {
                minimalLengths += item.MinimalLength;
                optimalLengths += item.OptimalLength;
                curLengths += item.Length;
            }
        }

        #endregion

        #region Alignment

        private void DoAlign()
        {
            // Resizing happens only with AutoFit on. Otherwise the lengths stay as they are and
            // only the positions are recomputed.
            if (AutoFit)
            {
                if (UseProportionalResizing)
                    ScaleItemsInto(Length);
                else
                    FitItemsInto(Length);
            }
            AlignPositions();
        }

        private void AlignPositions() { AlignPositions(myAlignment); }

        private void AlignPositions(EAlignment useAlignment)
        {
            // Force near alignment if there is no empty space to justify over.
            if (myLength <= SumLengths) useAlignment = EAlignment.Near;

            switch (useAlignment)
            {
                case EAlignment.Near:
                    int tempX = 0;
                    foreach (IAlignableLength item in myItems)
                    {
                        item.Position = tempX;
                        tempX += item.Length;
                    }
                    break;
                case EAlignment.Far:
                    // For Far alignment the items end exactly at myLength. For example, with
                    // length 100 and items totalling 70, the first item starts at 30.
                    int tempY = myLength - SumLengths;
                    foreach (IAlignableLength item in myItems)
                    {
                        item.Position = tempY;
                        tempY += item.Length;
                    }
                    break;
                case EAlignment.Center:
                    // Any odd unit of space goes to the far side. For example, with length 100 and
                    // a sum of 71, the start is 29 / 2 = 14.
                    int tempZ = (myLength - SumLengths) / 2;
                    foreach (IAlignableLength item in myItems)
                    {
                        item.Position = tempZ;
                        tempZ += item.Length;
                    }
                    break;
                case EAlignment.Justify:
                    int totalLength = myLength - SumLengths;
                    // The gaps go only between items. With a single item there are no gaps, and it
                    // sits at 0 just as with Near.
                    int segmentCount = Math.Max(Count - 1, 0);
                    int[] segmentLengths =
                        SplitLengthToSegments(totalLength, segmentCount);
                    int tempW = 0;
                    for (int i = 0; i < myItems.Count; i++)
                    {
                        IAlignableLength item = myItems[i];
                        item.Position = tempW;
                        tempW += item.Length;
                        // The last item gets no gap after it, so the split space lands exactly
                        // between the items.
                        if (i < segmentCount) tempW += segmentLengths[i];
                    }
                    break;
            }
        }

        #endregion

        #region Sizing and Scaling

        private int FitItemsInto(int totalLength, AlignableLengthCollection items)
        {
            // Get summery infortmation
            int effectiveMinimalLength = 0;
            int effectiveOptimalLength = 0;
            foreach (IAlignableLength item in items)
            {
                effectiveMinimalLength += item.MinimalLength;
                effectiveOptimalLength += item.OptimalLength;
            }

            // Fit the items according to the new total length given.
            if (totalLength <= effectiveMinimalLength)
            {
                // Just narrow to the mimimal length possible.
                foreach (IAlignableLength item in items)
                {
                    // At or below the total minimum, every item takes its minimum, and the
                    // overflow is returned as a negative result.
                    item.Length = item.MinimalLength;
                }
            }
            else if (totalLength < effectiveOptimalLength)
            {
                // Need to shrink items to use totalLength.
                int shrinkThreshold = totalLength - effectiveMinimalLength;
                int[] shrinkLengths =
                    new int[items.Count];
                for (int i = 0; i < items.Count; i++)
                {
                    IAlignableLength item = items[i];
                    shrinkLengths[i] = item.OptimalLength - item.MinimalLength;
                }
                int[] shrinkSegments =
                    SplitLengthToSegments(shrinkThreshold, shrinkLengths);
                for (int i = 0; i < items.Count; i++)
                {
                    IAlignableLength item = items[i];
                    item.Length = item.MinimalLength + shrinkSegments[i];
                }
            }
            else if (totalLength == effectiveOptimalLength)
            {
                // The item are in their maximal optimal length. Not shrinking,
                // not stretching.
                foreach (IAlignableLength item in items)
                {
                    item.Length = item.OptimalLength;
                }
            }
            else
            {
                // Need to strech items to use union totalLength.
                int stretchThreshold = totalLength - effectiveOptimalLength;
                int[] stretchMask = new int[items.Count];
                for (int i = 0; i < items.Count; i++)
                {
                    IAlignableLength item = items[i];
                    // Only unlimited items can grow, weighted by their optimal length. If every
                    // item is limited, all weights are 0, nothing grows, and the leftover space is
                    // returned as a positive result.
                    stretchMask[i] = (item.IsLimited) ? 0 : item.OptimalLength;
                }
                int[] stretchSegments = SplitLengthToSegments(stretchThreshold, stretchMask);
                for (int i = 0; i < items.Count; i++)
                {
                    IAlignableLength item = items[i];
                    item.Length = item.OptimalLength + stretchSegments[i];
                }
            }

            // calculate delta length
            int usedLength = 0;
            foreach (IAlignableLength item in items)
            {
                usedLength += item.Length;
            }
            // The return value is positive when space is left unused and negative when the items
            // overflow totalLength.
            int deltaSpace = totalLength - usedLength;

            return (deltaSpace);
        }

        private int FitItemsInto(int totalLength)
        {
            return (FitItemsInto(totalLength, myItems));
        }

        private void SaveWeights()
        {
            mySavedWeights.Clear();
            foreach (IAlignableLength item in myItems)
            {
                mySavedWeights.Add(item, item.Length);
            }
        }

        private int ScaleItemsInto(int totalLength)
        {
            // If item count has changed, we need to save a diffrent proportion
            // map.
            if (mySavedWeights.Count != myItems.Count) SaveWeights();

            // Resize all the items.
            return (ScaleItemsInto(totalLength, mySavedWeights));
        }

        private int ScaleItemsInto(int totalLength, AlignableLengthToIntMap weightMap)
        {
            // Find the current length of the items that need scaling
            int restItemsLength = 0;
            IAlignableLength[] itemsToScale = weightMap.Keys;
            foreach (IAlignableLength item in itemsToScale)
            {
                restItemsLength += item.Length;
            }

            // Find the length we need to split between the items.
            int deltaItemsLength = totalLength - restItemsLength;

            // Scale items by delta length
            return (ScaleItemsBy(deltaItemsLength, weightMap));
        }

        private int ScaleItemsBy(int deltaLength, AlignableLengthToIntMap weightMap)
        {
            // With nothing left to scale, the whole delta comes back, with its sign reversed.
            if (weightMap.Count == 0) return (-deltaLength);

            // Find the length we need to split between the items.
            IAlignableLength[] items = weightMap.Keys;
            int[] weights = weightMap.Values;
            int[] segments = SplitLengthToSegments(deltaLength, weights);

            // Add the rest of the delta to the used weight (unsplitable
            // remainder route).
            AlignableLengthToIntMap usedWeightMap = new AlignableLengthToIntMap();
            int unUsedDeltaLength = 0;
            for (int i = 0; i < segments.Length; i++)
            {
                // Scale the items size by the delta by weights. if an item is not
                // normalizable, retry to scale all other items, else mark it
                // as unusable.
                IAlignableLength item = items[i];
                item.Length += segments[i];
                // NormalizeLength reports how far the item had to be pushed back into its bounds.
                // That amount could not be applied to it.
                int normalizationDelta = NormalizeLength(item);
                if (normalizationDelta == 0)
                {
                    usedWeightMap.Add(item, weights[i]);
                }
                else
                {
                    // The part an item could not take is collected with its sign flipped, so it
                    // can be shared out again among the items that took their full share.
                    unUsedDeltaLength -= normalizationDelta;
                }
            }

            // Try again without the item that could not have been normalized.
            int oddRemainderDeltaLength = (unUsedDeltaLength == 0) ? 0 :
                ScaleItemsBy(unUsedDeltaLength, usedWeightMap);

            // free temporery usedWeightMap
            usedWeightMap.Clear();

            // return also the rest of the spescify delta length.
            return (oddRemainderDeltaLength);
        }

        private int[] SplitLengthToSegments(int lengthToSplit, int segmentCount)
        {
            int[] unweightedSegments = new int[segmentCount];
            // Equal weights of 1 split the length evenly, with the rounding spread as described
            // below.
            for (int i = 0; i < segmentCount; i++) unweightedSegments[i] = 1;
            return (SplitLengthToSegments(lengthToSplit, unweightedSegments));
        }

        private int[] SplitLengthToSegments(int lengthToSplit, int[] segmentWeights)
        {
            // Find out the number of the segments and sum of the weights.
            int[] splittedSegments = new int[segmentWeights.Length];
            int segmentCount = segmentWeights.Length;
            int totalWeight = 0;
            foreach (int segmentWeight in segmentWeights)
            {
                totalWeight += segmentWeight;
            }

            // Verify weigh valid, to the least.
            if (totalWeight == 0)
            {
                // Just get initialized (int) value, 0.
                for (int i = 0; i < segmentCount; i++)
                {
                    splittedSegments[i] = 0;
                }
                return (splittedSegments);
            }

            // Calculate the split.
            int restLength = lengthToSplit;
            int restWeight = totalWeight;
            for (int i = 0; i < segmentCount; i++)
            {
                // Calculate current segment's proportional length to current
                // weight of all segments together.
                int segmentWeight = segmentWeights[i];
                // Each segment is taken from what is still left, not from the original total. The
                // rounding errors therefore never add up, and the segments always sum to
                // lengthToSplit. For example, 10 over weights 1, 1, 1 gives 3 (from 3.33), then 4
                // (3.5 rounds to the even number 4), then 3.
                double ratio = (restWeight != 0) ?
                    segmentWeight / (double)restWeight : 0D;

                // Find current segment length to fit the ratio between the
                // current height and weight.
                double realSegmentLength = restLength * ratio;
                // Math.Round uses banker's rounding here, so exact halves go to the even
                // neighbour.
                int segmentLength = (int)Math.Round(realSegmentLength);

                // Save current segment length
                splittedSegments[i] = segmentLength;

                // Reduce the used weight from the rest.
                restLength -= segmentLength;
                restWeight -= segmentWeight;
            }
            return (splittedSegments);
        }

        /// <summary>
        /// Tries to normalize the length to fit the items' min and optimal lengths.
        /// </summary>
        /// <param name="item">
        /// The IAlignableLength to structure the length of.
        /// </param>
        /// <returns>
        /// An integer representing the delta length that could not have been used
        /// because of the boundry that the IAlignableLength sets.
        /// </returns>
        private int NormalizeLength(IAlignableLength item)
        {
            int deltaLength;
            // Raising an item to its minimum gives a positive delta. Cutting a limited item down
            // to its optimum gives a negative one. Unlimited items are never cut above their
            // optimum.
            if (item.Length < item.MinimalLength)
            {
                deltaLength = item.MinimalLength - item.Length;
            }
            else if ((item.Length > item.OptimalLength) && item.IsLimited)
            {
                deltaLength = item.OptimalLength - item.Length;
            }
            else
            {
                deltaLength = 0;
            }

            // The item is changed in place, and the returned delta is exactly how much its length
            // moved.
            item.Length += deltaLength;
            return (deltaLength);
        }

        #endregion

        #region IAlignableLength Properties Validation and Classification

        private bool IsValidItem(IAlignableLength item)
        {
            bool validLowerBorder = (0 <= item.MinimalLength);
            bool validUpperBound = (item.OptimalLength < int.MaxValue);
            bool validBounds = (item.MinimalLength <= item.OptimalLength);
            return validLowerBorder && validUpperBound && validBounds;
        }

        private bool IsFixedItem(IAlignableLength item)
        {
            return (item.MinimalLength == item.OptimalLength && item.IsLimited);
        }

        private bool IsShrinkableItem(IAlignableLength item)
        {
            return (item.MinimalLength < item.OptimalLength);
        }

        private bool IsGrowableItem(IAlignableLength item)
        {
            return (!item.IsLimited);
        }

        private bool HasGrowableItem()
        {
            foreach (IAlignableLength item in myItems)
            {
                if (IsGrowableItem(item)) return (true);
            }
            return (false);
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when some properties that define LengthAligner's alignment
        /// definition have changed. Called by Insert, RemoveAt, Add, Remove, and
        /// Clear.
        /// </summary>
        protected virtual void OnAlignDefinitionChanged()
        {
            // If we don't have event handlers subscribed, don't bother
            // checking values
            if (AlignDefinitionChanged != null)
            {
                // Check to see if AlignDefinition has changed
                int min = MinimalLength;
                int opt = OptimalLength;
                bool isLimited = IsLimited;
                if (min != mySavedMinimalLength ||
                    opt != mySavedOptimalLength ||
                    isLimited != mySavedIsLimited)
                {
                    // Only if length aligner properties were modified since last
                    // saved, save the aligner's new lengths.
                    mySavedMinimalLength = min;
                    mySavedOptimalLength = opt;
                    mySavedIsLimited = isLimited;
                    // The event is raised only when one of the three values has really changed
                    // since the last report.
                    AlignDefinitionChanged(this, null);
                }
            }
        }

        // Fires when an item (IAlignableLength) inside the LengthAligner's
        // items list has changed its length parameters. Validates the item
        // dimentions (normalization) and fires the event OnAlignDefinitionChanged.
        private void ItemsAlignDefinitionChanged(object sender, EventArgs e)
        {
            // Normalize items' dimentions (new limitation on size)
            bool isNormalized = false;
            // Every item is re-clamped, not just the sender, because the sender is not used.
            foreach (IAlignableLength item in myItems)
            {
                int deltaSpace = NormalizeLength(item);
                if (deltaSpace != 0) isNormalized = true;
            }

            // If an item has been normalized, or AutoFit may refit the items, align again.
            if (isNormalized || AutoFit)
            {
                DoAlign();
            }
            OnAlignDefinitionChanged();
        }

        #endregion

        #endregion

        #region Internal Classes

        /// <summary>
        /// A snapshot class for comparing LengthAligner.
        /// </summary>
        public class Snapshot
        {
            // This class is nested inside the LengthAligner class.
            #region Internal Members

            private IAlignableLength[] items;
            private int[] positions;
            private int[] lengths;

            #endregion

            #region CTor

            // Take a snapshot (new one).
            internal Snapshot(LengthAligner aligner)
            {
                Update(aligner);
            }

            #endregion

            #region Methods

            // Take a snapshot (update an exeisting one).
            internal void Update(LengthAligner aligner)
            {
                // The items are copied, so later inserts or removals in the aligner do not change
                // the snapshot's item list.
                items = aligner.myItems.ToArray();
                positions = new int[items.Length];
                lengths = new int[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    positions[i] = items[i].Position;
                    lengths[i] = items[i].Length;
                }
            }

            // Compares itself with another Snapshot
            internal bool IsEqualTo(Snapshot other)
            {
                // check lengths
                if (items.Length != other.items.Length) return (false);

                // check object identification
                for (int i = 0; i < items.Length; i++)
                {
                    // Items are matched by reference and by index, so the same items in a
                    // different order count as a change.
                    bool itemsMatch = (items[i] == other.items[i]);
                    bool lengthMatch = (lengths[i] == other.lengths[i]);
                    bool positionMatch = (positions[i] == other.positions[i]);
                    bool matchAll = itemsMatch && lengthMatch && positionMatch;
                    if (!matchAll) return (false);
                }

                // no differences were found
                return (true);
            }

            // Compares itself with a LengthAligner
            internal bool IsEqualTo(LengthAligner aligner)
            {
                Snapshot other = new Snapshot(aligner);
                return (IsEqualTo(other));
            }

            #endregion
        }

        #endregion
    }
}
