using System;
using System.Collections.Generic;

namespace ArrayDataSource
{
  /// <summary>
  /// A dynamic tagged buffer that can be extended at the start and end.
  /// </summary>
  /// <typeparam name="T">The element type of the buffer.</typeparam>
  public class DoubleEndedBuffer<T>
  {
    #region Construction and Destruction
    /// <summary>
    /// Initialise our buffer and allocate an initial chunk. 
    /// </summary>
    /// <param name="bufferSize">The size of the initial buffer. </param>
    public DoubleEndedBuffer(int bufferSize)
    {
      InternalBufferSize = bufferSize;
      Clear();
    }

    /// <summary>
    /// Initialise our timeline and allocate the initial buffer with the initial values passed in.
    /// </summary>
    /// <param name="initialValues">The values to use as first elements of the buffer.</param>
    public DoubleEndedBuffer(T[] initialValues)
    {
      // Block size is half the input length, at least 16; 100 values give blocks of 50.
      InternalBufferSize = Math.Max(16, initialValues.Length / 2);
      Clear();
      Append(initialValues);
    }

    /// <summary>
    /// Constructor for empty array timeline.
    /// </summary>
    public DoubleEndedBuffer()
      : this(16)
    {
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Clears the dynamic buffer.
    /// </summary>
    public void Clear()
    {
      size = 0;
      
      // init the buffer list
      internalBuffers = new List<T[]>();
      // Clear always leaves two empty blocks, a front one to fill backwards and a back one to fill
      // forwards, with the data boundary between them.
      ExtendBack();

      // pre-extend to the front (as we cheated).
      ExtendFront();

      // set the starting offset to the end of the front buffer.
      firstBufferStartIndex = InternalBufferSize;

      // set the end index to the start of our only buffer.
      lastBufferEndIndex = 0;
    }

    /// <summary>
    /// Makes this buffer an exact copy of another buffer.
    /// </summary>
    /// <param name="other">The other buffer to replicate.</param>
    public void Assign(DoubleEndedBuffer<T> other)
    {
      size = other.Size;
      InternalBufferSize = other.InternalBufferSize;
      firstBufferStartIndex = other.firstBufferStartIndex;
      lastBufferEndIndex = other.lastBufferEndIndex;

      internalBuffers = new List<T[]>();
      foreach (T[] buffer in other.internalBuffers)
      {
        // Blocks are cloned, so writes to either buffer after Assign do not affect the other.
        internalBuffers.Add((T[])buffer.Clone());
      }
    }

    /// <summary>
    /// Appends an set of values to the back of the series.
    /// </summary>
    /// <param name="values">The values to append.</param>
    public void Append(T[] values)
    {
      // shortcircuit if we are appending an empty set
      if (values.Length == 0)
      {
        return;
      }

      // Update the count of values currently in the buffer.
      size += values.Length;
      
      // Appending continues in the last block at lastBufferEndIndex and adds blocks as each one
      // fills.
      int valuesCopied = 0;
      int startIndex = lastBufferEndIndex;
      int currentBufferIndex = internalBuffers.Count - 1;

      // Cycle through the internal buffers until and copy until all values have been added.
      do
      {
        // calculate the number of elements to copy using the current internal buffer.
        int copyBlockLength = System.Math.Min(InternalBufferSize - startIndex, values.Length - valuesCopied);

        // copy the values into the internal buffer, last block ends at the last element.
        CopyToInternalBuffer(values, valuesCopied, currentBufferIndex, startIndex, copyBlockLength);
        
        // account for the count of copied elements
        valuesCopied += copyBlockLength;

        // increment the start index
        startIndex += copyBlockLength;

        // break out if we have copied all the values
        if (valuesCopied >= values.Length)
        {
          break;
        }

        // add a new buffer at the end
        ExtendBack();

        // reset the start index of the new buffer.
        startIndex = 0;
        currentBufferIndex++;
      } while (true);

      // if we ended up at the end of a buffer - then all is well as we can allocte a new buffer at the next put.
      if (startIndex == InternalBufferSize)
      {
        // A full last block is followed at once by an empty one, so lastBufferEndIndex is always
        // below InternalBufferSize and the last block always has room.
        ExtendBack();
        startIndex = 0;
      }

      // set the position of the end of the last buffer
      lastBufferEndIndex = (startIndex % InternalBufferSize);
    }

    /// <summary>
    /// This function provides a light-weight wrapper around arrayblockcopy to
    /// write values to a certain internal buffer and offset. Since this is a straight
    /// copy operation, there is no need to go through the GetValue/SetValue indexers.
    /// </summary>
    /// <param name="values">The values to copy.</param>
    /// <param name="valuesStartIndex">The index into the values array to copy from.</param>
    /// <param name="currentBuffer">The index into the internal buffers.</param>
    /// <param name="currentBufferOffset">The offset into the internal buffer to copy to.</param>
    /// <param name="blockLength">The number of elements to copy.</param>
    private void CopyToInternalBuffer(T[] values, int valuesStartIndex, int currentBuffer, int currentBufferOffset, int blockLength)
    {
      for (int i = valuesStartIndex; i < valuesStartIndex + blockLength; i++)
      {
        internalBuffers[currentBuffer][currentBufferOffset + i - valuesStartIndex] = values[i];
      }
    }

    /// <summary>
    /// This function provides a light-weight wrapper around arrayblockcopy to
    /// write values from a certain internal buffer and offset to a values array. Since this is a straight
    /// copy operation, there is no need to go through the GetValue/SetValue indexers.
    /// </summary>
    /// <param name="values">The values to copy to.</param>
    /// <param name="valuesStartIndex">The index into the values array to copy to.</param>
    /// <param name="currentBuffer">The index into the internal buffers.</param>
    /// <param name="currentBufferOffset">The offset into the internal buffer to copy from.</param>
    /// <param name="blockLength">The number of elements to copy.</param>
    private void CopyFromInternalBuffer(T[] values, int valuesStartIndex, int currentBuffer, int currentBufferOffset, int blockLength)
    {
      for (int i = valuesStartIndex; i < valuesStartIndex + blockLength; i++)
      {
        values[i] = internalBuffers[currentBuffer][currentBufferOffset + i - valuesStartIndex];
      }
    }

    /// <summary>
    /// Prepends an set of values to the front of the series.
    /// </summary>
    /// <param name="values">The values to prepend.</param>
    public void Prepend(T[] values)
    {
      // shortcircuit if we are appending an empty set
      if (values.Length == 0)
      {
        return;
      }

      // Update the count of values currently in the buffer.
      size += values.Length;

      int bufferStartIndex = firstBufferStartIndex;
      // values are copied back to front: the last min(firstBufferStartIndex, n) go into the free
      // front space. With 5 free and 12 values, values 7..11 fill slots 0..4, then 0..6 go into a
      // new block.
      int valuesCopied = values.Length - System.Math.Min(firstBufferStartIndex, values.Length);
      int copyBlockLength = System.Math.Min(bufferStartIndex, values.Length - valuesCopied);

      // Cycle through the front internal buffer and copy until all values have been added.
      while (copyBlockLength > 0)
      {
        // copy the values into the internal buffer, first block ends at the last element.
        CopyToInternalBuffer(values, valuesCopied, 0, bufferStartIndex - copyBlockLength, copyBlockLength);

        // account for the start of the copied region
        bufferStartIndex -= copyBlockLength;

        // account for the count of copied elements
        copyBlockLength = System.Math.Min(valuesCopied, InternalBufferSize);
        // The next chunk is the block of values just before the ones already copied, at most one
        // block long.
        valuesCopied -= copyBlockLength;

        // dont allocate new buffer unless we are at the end of the current front buffer.
        if (valuesCopied > 0 || bufferStartIndex == 0)
        {
          // A new front block is added whenever more values remain or the front block is exactly
          // full, so firstBufferStartIndex stays above 0.
          ExtendFront();
          bufferStartIndex = InternalBufferSize;
        }
      }

      // set the position of the end of the last buffer
      this.firstBufferStartIndex = bufferStartIndex;
    }

    /// <summary>
    /// Get a value from the buffer.
    /// </summary>
    /// <param name="index">Index to query.</param>
    /// <returns>Typed item.</returns>
    public T this[int index]
    {
      get { return GetValue(index); }
    }

    /// <summary>
    /// Wrapper for linear index queries.
    /// </summary>
    /// <param name="index">The index to query the value at.</param>
    /// <returns>The item at the specified index.</returns>
    public T GetValue(int index)
    {
      // check if position is valid
      if (index < 0 || index >= Size)
        return default(T);

      // convert our linear index to and index into a buffer and a buffer offset.
      int bufferIndex, bufferOffset;
      CalculateBufferPosition(index, out bufferIndex, out bufferOffset);
      return internalBuffers[bufferIndex][bufferOffset];
    }

    /// <summary>
    /// Gets a range of values from the array timeline.
    /// </summary>
    /// <param name="startIndex">Zero-based start of series to get.</param>
    /// <param name="count">How many values to get.</param>
    /// <returns>(Sub-)Array of requested items.</returns>
    /// <remarks>
    /// Caller must know that range is mapped to the buffer via some unknown
    /// paradigm.
    /// </remarks>
    public T[] GetValues(int startIndex, int count)
    {
      // Returns null, not an empty array, for a zero count or a start at or past Size; a count
      // running past Size reads unused slots as default(T).
      if (count == 0 || startIndex >= Size)
        return null;
      
      T[] result = new T[count];

      // convert our linear index to and index into a buffer and a buffer offset.
      int bufferIndex, bufferOffset;
      CalculateBufferPosition(startIndex, out bufferIndex, out bufferOffset);

      int valuesCopied = 0;

      // Cycle through the front internal buffer and copy until all values have been added.
      while (valuesCopied != count)
      {
        // if we exceed the number of internal buffers with startindex, bail out
        if (bufferIndex >= internalBuffers.Count)
        {
          // Stops at the last block; the rest of the result stays default(T).
          break;
        }

        // if start position is at the last internal buffer, decrement the count to avoid overrun
        if (bufferIndex == internalBuffers.Count)
        {
          if (count - valuesCopied > lastBufferEndIndex)
          {
            count = valuesCopied + lastBufferEndIndex;
          }
        }

        // calculate the number of elements to copy using the current internal buffer.
        int copyBlockLength = System.Math.Min(InternalBufferSize - bufferOffset, count - valuesCopied);

        // copy the values into the internal buffer, last block ends at the last element.
        CopyFromInternalBuffer(result, valuesCopied, bufferIndex, bufferOffset, copyBlockLength);

        // account for the start of the copied region
        bufferOffset = 0;

        // increment buffer index to proceed to the next buffer
        bufferIndex++;

        // account for the count of copied elements
        valuesCopied += copyBlockLength;
      } 

      // return the values obtained
      return result;
    }

    /// <summary>
    /// Maps our dynamic linear index to an index into the buffer pointing to the internal buffers.
    /// </summary>
    /// <param name="startIndex">The index to calculate a buffer position for.</param>
    /// <param name="bufferIndex">The internal buffer corresponding to the index</param>
    /// <param name="bufferOffset">The offset into the internal buffer.</param>
    protected void CalculateBufferPosition(int startIndex, out int bufferIndex, out int bufferOffset)
    {
      bufferIndex = 0;
      // Linear index 0 is at firstBufferStartIndex in block 0, or at block 1 offset 0 when the
      // front block is empty.
      bufferOffset = firstBufferStartIndex;

      // get an index into the start of the buffer
      if (bufferOffset == InternalBufferSize) 
      {
        bufferIndex++;
        bufferOffset = 0;
      }

      // cycle over all the buffers
      int count = 0;
      // Whole blocks are skipped until the target lies inside the current block. With block size
      // 16 and start offset 10, index 20 becomes block 1, offset 14.
      while (count < startIndex)
      {
        // check if we can entier the buffer before the end of it...
        if (count + InternalBufferSize - bufferOffset < startIndex)
        {
          count += (InternalBufferSize - bufferOffset);
          bufferOffset = 0;
          bufferIndex++;
          continue;
        }
        else
        {
          bufferOffset += (startIndex - count);
          break;
        }
      }

      // wrap around the buffer in case the offset equals the last index exactly
      if (bufferOffset == this.InternalBufferSize)
      {
        // An offset that lands exactly at the block end moves to the start of the next block.
        bufferOffset = 0;
        bufferIndex++;
      }
    } 

    /// <summary>
    /// Obtain all the possible values. To have the correct length of the array, use
    /// Size to obtain the number of the values.
    /// </summary>
    /// <returns>The typed items.</returns>
    public T[] GetAllValues()
    {
      // our dynamic array will always contain the relevant data
      // since we obtain the number of stored element from it.
      return GetValues(0, Size);
    }

    /// <summary>
    /// Add a new internal buffer to the start of the buffer.
    /// </summary>
    private void ExtendFront()
    {
      this.internalBuffers.Insert(0, new T[InternalBufferSize]);
    }

    /// <summary>
    /// Add a new internal buffer to the end of the buffer.
    /// </summary>
    private void ExtendBack()
    {
      this.internalBuffers.Add(new T[InternalBufferSize]);
    }
    #endregion
    #region Properties

    /// <summary>
    /// Get or set the size of internal buffers.
    /// </summary>
    public int InternalBufferSize { get; set; }

    /// <summary>
    /// Get or set the size of the buffer.
    /// </summary>
    public int Size
    {
      get { return size; }
      // Setting Size does not move or allocate data; GetValue checks only against this count.
      set { size = value; }
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Set a value to the array.
    /// </summary>
    /// <param name="index">Index in the array to write to.</param>
    /// <param name="values">New values to write.</param>
    public void SetAt(int index, T values)
    {
      // convert our linear index to and offset into a buffer and an offset into that buffer
      int bufferIndex, bufferOffset;
      // No bounds check: an index outside the allocated blocks throws from the list or array
      // access.
      CalculateBufferPosition(index, out bufferIndex, out bufferOffset);

      // straight write to the buffer
      CopyToInternalBuffer(new T[] { values }, 0, bufferIndex, bufferOffset, 1);
    }
    #endregion
    #region Constants
    /// <summary>
    /// This is the default size of the internal buffers we allocate.
    /// </summary>
    protected const int DefaultInternalBufferSize = 16;
    #endregion
    #region Data members
    /// <summary>
    /// This list contains the actual data, allocated in fixed blocks. By using a list
    /// we do not have to resize the underlying arrays. Just add blocks to the front and
    /// to the back of these block buffers...
    /// </summary>
    protected List<T[]> internalBuffers;

    /// <summary>
    /// The start index of the first buffer, buffers before this index are not valid.
    /// </summary>
    protected int firstBufferStartIndex;
    
    /// <summary>
    /// The end index of the last buffer, buffers after that index are not valid.
    /// </summary>
    protected int lastBufferEndIndex;

    /// <summary>
    /// The number of elements stored into the buffer.
    /// </summary>
    private int size;
    #endregion
  }
}
