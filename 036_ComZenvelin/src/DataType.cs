/*
 * Pairs a DataTypeEnum tag with an untyped payload; both are fixed at construction and exposed
 * read-only.
 */
using System;

namespace Com.Zenvelin
{
    class DataType
    {
        private readonly DataTypeEnum type;
        private readonly object payload;

        public DataTypeEnum Type => type;
        public object Payload => payload;
        public DataType(DataTypeEnum type, object payload)
        {
            this.type = type;
            this.payload = payload;
        }

    }
}
