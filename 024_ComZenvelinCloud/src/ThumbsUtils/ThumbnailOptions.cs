namespace Com.Zenvelin.Cloud.ThumbsUtils
{
    /// <summary>
    /// Values are distinct bits and can be OR-ed together. Without [Flags], ToString prints a
    /// number for combinations.
    /// </summary>
    public enum ThumbnailOptions
    {
        /// <summary>
        /// Do not allow the method to return a Bitmap that's grater than the image on disk.
        /// AKA, Set this flag to control upsize behavior
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Allow the method to return a Bitmap thats larger than the image on disk. By default we return NULL.
        /// </summary>
        BiggerSizeOk = 0x1,

        /// <summary>
        /// Return the image only if it already exists in cache. Else will return NULL.
        /// Never cache or create new cache files.
        /// </summary>
        InMemoryOnly = 0x2,

        /// <summary>
        /// Get the associated FILE icon. This will return a small thumb of the assocaited icon and NOT the image itself.
        /// You dont need to SET the flag ThumbnailOnly if you set this flag.
        /// </summary>
        IconOnly = 0x4, //Get the associated FILE icon and not the actual image itself

        /// <summary>
        /// Flag which makes sure only a thumbnail is returned and never a Icon. By default (ThumbsOnly = false) we would return an icon if thumbnail wasnt available.
        /// Icons can be generated much quicker so almost all system freeze issues should always be with Thumbnails only getting scanned.
        /// </summary>
        ThumbnailOnly = 0x8,
        /// <summary>
        /// Return the image only if it already exists in cache. 
        /// else will return the image if possible and also save it to cache
        /// </summary>
        InCacheOnly = 0x10

    }
}
