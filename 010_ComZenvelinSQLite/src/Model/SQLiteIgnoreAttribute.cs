/*
 * An internal marker attribute; BLLBase's insert, its updates and All skip every property that
 * carries it.
 */
using System;

namespace Com.Zenvelin.SQLite.Model
{
    class SQLiteIgnoreAttribute : Attribute
    {
        public SQLiteIgnoreAttribute()
        {
        }
    }
}
