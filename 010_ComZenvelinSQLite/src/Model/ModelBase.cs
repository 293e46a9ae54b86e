/*
 * Base of every BLLBase model, giving virtual Id and LocalId that subclasses may override.
 */
namespace Com.Zenvelin.SQLite.Model
{
    public abstract class ModelBase
    {
        public virtual long Id { get; set; }

        public virtual int LocalId { get; set; }
    }
}
