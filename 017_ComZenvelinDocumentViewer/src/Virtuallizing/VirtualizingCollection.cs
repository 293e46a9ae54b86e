/*
 * Presents a PDF document's rendered images as a list of blocks, each a list of Size image entries
 * keyed by block number and fetched as one range from an items provider. Reading the indexer
 * inside the render range creates or reloads the block through RequestItem, LoadItem and
 * PopulateItem, which copy fetched images into the block's existing entries, then runs
 * CleanUpItems. Clean-up releases images of blocks whose last request is older than Timeout and
 * that lie outside the render range, marking them NeedUpdate so the next request refetches them.
 * Both render bounds start at 0, so SetRenderRange should be called before reading.
 */
using Com.Zenvelin.DocumentViewer.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Com.Zenvelin.DocumentViewer.Virtuallizing
{
    /// <summary>
    /// Only reads are supported: each adding, removing or setting member throws
    /// NotSupportedException.
    /// </summary>
    public class VirtualizingCollection : IList
    {
        #region Member Variables

        /// <summary>
        /// Entries per block; also the length of each range fetched from the provider and the
        /// divisor that maps a flat index to a block.
        /// </summary>
        private readonly int            size       = 10;
        private readonly Dictionary<int, IList<PDFImageInfo>> items = new Dictionary<int,IList<PDFImageInfo>>();
        private readonly Dictionary<int, DateTime> itemActiveTimes = new Dictionary<int, DateTime>();
        /// <summary>
        /// -1 means the count has not been fetched yet.
        /// </summary>
        private int                     count      = -1;
        private readonly IItemsProvider<IList<PDFImageInfo>> itemsProvider;
        /// <summary>
        /// Left at TimeSpan.Zero by the first two constructors, in which case any block outside the
        /// render range is released by the next clean-up once any time has passed since its last
        /// request.
        /// </summary>
        private readonly TimeSpan timeout;
        /// <summary>
        /// Inclusive bounds counted in block numbers, not flat indices.
        /// </summary>
        private int renderStartIndex;
        private int renderEndtIndex;


        #endregion Member Variables

        #region Properties

        public IItemsProvider<IList<PDFImageInfo>> ItemsProvider => itemsProvider;

        public int Size => this.size;

        public TimeSpan Timeout => timeout;
        #endregion Properties



        #region Constructors

        public VirtualizingCollection(IItemsProvider<IList<PDFImageInfo>> itemsProvider)
        {
            this.itemsProvider = itemsProvider;
        }

        public VirtualizingCollection(IItemsProvider<IList<PDFImageInfo>> itemsProvider, int size)
            : this(itemsProvider)
        {
            this.size = size;
        }

        public VirtualizingCollection(IItemsProvider<IList<PDFImageInfo>> itemsProvider, int size, TimeSpan timeout)
            : this(itemsProvider, size)
        {
            this.timeout = timeout;           
        }
        /// <summary>
        /// ≥ı ºªØŒƒµ µΩ∫√∂‡“≥£¨“¡–
        /// </summary>
        public VirtualizingCollection(IItemsProvider<IList<PDFImageInfo>> itemsProvider, int size, TimeSpan timeout,
            int  totalPages,DocumentType documentType)
            : this(itemsProvider, size, timeout)
        {
            // Pre-fills blocks 0 to totalPages-1 with size entries carrying the document type;
            // these blocks get no active time here, so clean-up skips them until their first
            // request stamps one.
            for (var i = 0; i < totalPages; i++)
            {
                var imageInfos = new List<PDFImageInfo>();
                for (var j = 0; j < size; j++)
                {
                    imageInfos.Add(new PDFImageInfo { DocumentType = documentType });
                }

                items[i] = imageInfos;
            }            

        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns 0 without a provider, so Count is 0 and enumeration yields nothing.
        /// </summary>
        protected int FetCount()
        {
           
            if (ItemsProvider == null)        
                return 0;

            return ItemsProvider.FetchCount();
        }
        protected IEnumerable<PDFImageInfo> FetchItem(int index)
        {
            // Block 2 with Size 10 asks for FetchRange(20, 10); without a provider the result is
            // null.
            return ItemsProvider?.FetchRange(index * this.Size, this.Size);
        }

        protected virtual void InitCount()
        {
            // Overwrites any cached count, so a later read of Count does not fetch again.
            this.Count = this.FetCount();
        }

        /// <summary>
        /// A block not yet in the dictionary is added with Size empty entries before loading, so
        /// PopulateItem copies the fetched images into it. An existing block is reloaded only if some entry
        /// needs an update and is not already rendering; entries are marked as rendering first so a
        /// repeated request does not load the block twice.
        /// </summary>
        protected virtual void RequestItem(int index)
        {
            lock (items)
            {
                try
                {
                    if (items == null)
                        return;

                    if (!this.items.ContainsKey(index))
                    {
                        // New entries here carry no document type, unlike those pre-filled by the
                        // fourth constructor.
                        this.items.Add(index, Enumerable.Range(0, this.Size).Select(_ => new PDFImageInfo()).ToList());
                        itemActiveTimes.Add(index, DateTime.UtcNow);
                        this.LoadItem(index);
                    }
                    else
                    {

                        if (this.items[index] != null && this.items[index].Any(p => p.NeedUpdate && !p.InRendering))
                        {
                            foreach (var item in this.items[index])
                            {
                                item.NeedUpdate = false;
                                item.InRendering = true;
                            }

                            this.LoadItem(index);
                        }
                        // The dictionary indexer adds the key when absent, so blocks pre-filled by
                        // the constructor get their first active time here and become eligible for
                        // clean-up.
                        itemActiveTimes[index]= DateTime.UtcNow;
                    }
                   
                }
                catch (Exception ex)
                { }
               
            }
        }
        protected virtual void LoadItem(int index)
        {
            PopulateItem(index, FetchItem(index));                    
        }      

        /// <summary>
        /// Copies by position, fetched entry i into block entry i for i below size, keeping the
        /// block's own entry objects so anything holding the block list sees the new images. When
        /// the fetch returns nothing, entries only lose InRendering and keep their previous images.
        /// </summary>
        protected virtual void PopulateItem(int index, IEnumerable<PDFImageInfo> items)
        {
            if (this.items != null && this.items.ContainsKey(index))
            {
                IList<PDFImageInfo> imageInfos  = this.items[index];
                if (imageInfos == null)
                    return;

                for (int i = 0; i < size; i++)
                {
                    PDFImageInfo imageInfo = imageInfos[i];

                    // Cleared for every entry whether or not data arrived, so RequestItem can
                    // reload the block once its entries are marked NeedUpdate again.
                    imageInfo.InRendering = false;

                    if (items.Count() > 0)
                    {
                        var item = items.ElementAt(i);
                        imageInfo.ImageSource = item.ImageSource;
                        imageInfo.PageMargin = item.PageMargin;
                        imageInfo.Margin = item.Margin;

                        item = null;
                    }
                }              
            }
        }
        public void CleanUpItems()
        {
            try
            {
                // Iterates a copy of the keys because times are removed from the dictionary inside
                // the loop.
                foreach (var key in new List<int>(this.itemActiveTimes.Keys))
                {
                    if ((DateTime.UtcNow - this.itemActiveTimes[key]) > this.Timeout)
                    {
                        if (key < this.renderStartIndex || key > this.renderEndtIndex)
                        {
                            if (this.items != null && this.items.ContainsKey(key))
                            {
                                foreach (var imageInfos in this.items[key])
                                {
                                    imageInfos.ImageSource = null;
                                    imageInfos.NeedUpdate = true;
                                }                              
                            }
                            // Without a time this block is not checked again until a request
                            // stamps it; its entries stay in items with null images.
                            this.itemActiveTimes.Remove(key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Same release rule against an explicit range, but times are kept, so the same blocks
        /// match again on every later call; ends with a forced garbage collection to reclaim the
        /// dropped images.
        /// </summary>
        public void CleanUpItems(int start,int end)
        {            
            foreach (var key in new List<int>(this.itemActiveTimes.Keys) )
            {
                if ((DateTime.UtcNow - this.itemActiveTimes[key]) > this.Timeout && (key < start || key > end))
                {
                    if (this.items.ContainsKey(key))
                    {
                        foreach (var imageInfos in this.items[key])
                        {
                            imageInfos.ImageSource = null;
                            imageInfos.NeedUpdate = true;
                        }
                        
                    }                 

                }
            }

            GC.Collect();
        }
        public void CleanUpAllItems()
        {
            // Removes blocks entirely; the next request inside the render range rebuilds a block
            // with fresh entries and fetches it.
            this.items?.Clear();
            this.itemActiveTimes?.Clear();
        }
        /// <summary>
        /// Keeps current images but marks every stamped block for reload, then clears all times;
        /// the next request of each such block refetches it unless its entries are still rendering,
        /// and stamps it again.
        /// </summary>
        public void CleanUpAllImges()
        {
            try
            {
                foreach (var key in new List<int>(this.itemActiveTimes.Keys))
                {
                    if (this.items != null && this.items.ContainsKey(key))
                    {
                        foreach (var imageInfos in this.items[key])
                        {
                            imageInfos.NeedUpdate = true;
                        }
                    }
                }

                this.itemActiveTimes?.Clear();
            }
            catch (Exception ex)
            {

            }


        }
        #endregion Methods

        #region IList Implementation

        public IEnumerable<PDFImageInfo> this[int index]
        {
            get
            {
                // With Size 10, index 23 maps to block 2 and entry 3; the whole block is returned,
                // not the single entry.
                int itemsIndex = index / this.Size;
                int itemIndex = index % this.Size;

                // Blocks outside the render range are returned without a request, so they are
                // never loaded or refreshed here; an index with no block gives null, as inside the
                // range.
                if (itemsIndex < renderStartIndex || itemsIndex > renderEndtIndex)
                {
                    return items.ContainsKey(itemsIndex) ? items[itemsIndex] : null;
                }
                this.RequestItem(itemsIndex);


                // Runs after each in-range read, so idle blocks are released as the reader moves
                // through the list.
                CleanUpItems();

                if (!items.ContainsKey(itemsIndex))
                    return null;

                if (items[itemsIndex] == null)
                    return null;

                if (items[itemsIndex].Count() == 0)
                    return null;

                return items[itemsIndex];

            }
            set { throw new NotSupportedException(); }
        }
        public virtual int Count
        {
            get
            {
                // The provider is asked only on the first read and the result cached.
                if (this.count == -1)
                {
                    this.count = this.FetCount();
                }
                return this.count;
            }
            set
            {
                this.count = value;
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public object SyncRoot
        {
            // Locking SyncRoot locks the collection object, not the items dictionary that
            // RequestItem locks.
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public void Add(IEnumerable<PDFImageInfo> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Contains and IndexOf report no match for any value.
        /// </summary>
        public bool Contains(IEnumerable<PDFImageInfo> item)
        {
            return false;
        }

        public void CopyTo(IEnumerable<PDFImageInfo>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<IEnumerable<PDFImageInfo>> GetEnumerator()
        {
            // Each index from 0 to Count-1 goes through the indexer, so consecutive indices in one
            // block yield the same list and in-range blocks are requested as enumeration passes
            // them.
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }

        public int IndexOf(IEnumerable<PDFImageInfo> item)
        {
            return -1;
        }

        public void Insert(int index, IEnumerable<PDFImageInfo> item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(IEnumerable<PDFImageInfo> item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set { throw new NotSupportedException(); }
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            // A non-null value of another type throws InvalidCastException from the cast.
            return Contains((IEnumerable<PDFImageInfo>)value);
        }

        public int IndexOf(object value)
        {
            return IndexOf((IEnumerable<PDFImageInfo>)value);
        }

        public void Insert(int index, object value)
        {
            // Forwards to the typed overload, which throws NotSupportedException.
            Insert(index, (IEnumerable<PDFImageInfo>)value);
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }
        #endregion IList Implementation
        /// <summary>
        /// Exposes the live dictionary, so changes made through it alter the blocks the indexer
        /// returns.
        /// </summary>
        public Dictionary<int, IList<PDFImageInfo>> Items => this.items;

        /// <summary>
        /// Start 2 and end 4 with Size 10 cover flat indices 20 to 49; nothing is checked, so a
        /// start above the end leaves every block outside the range.
        /// </summary>
        public void SetRenderRange(int start,int end)
        {

            renderStartIndex = start;
            renderEndtIndex = end;
        }
    }
}
