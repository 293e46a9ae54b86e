using System;

namespace Com.Zenvelin
{
    /// <summary>
    /// Pairs a queue entry with its kind so the worker knows how to process the payload.
    /// </summary>
    class DataType
    {
        private readonly DataTypeEnum type;
        private readonly object obj;

        public DataTypeEnum Type => type;
        public object Obj => obj;
        public DataType(DataTypeEnum type, object obj)
        {
            this.type = type;
            this.obj = obj;
        }

    }
}
