/*
 * Gives each object a log4net logger named after its runtime type and builds property change
 * notification on top of it. Update runs an optional adjust step, skips equal values, then hands
 * off to Coerce. Coerce calls the before hook, assigns the field, calls the after hook, raises
 * PropertyChanged and finally calls the final hook. Hook exceptions are logged and swallowed, so
 * assignment and notification still go ahead.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Com.Zenvelin
{
    public class LogObject
    {
        #region Log
        log4net.ILog _log;

        public virtual log4net.ILog Log { get { return _log; } }
        #endregion Log

        public LogObject()
        {
            // GetType() returns the runtime class, so a derived class logs under its own short
            // name rather than LogObject.
            _log = log4net.LogManager.GetLogger(this.GetType().Name);
        }
    }

    public class NotifyObject : LogObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Update<T>(ref T field, T value
            , [CallerMemberName] string propertyName = null
            , Func<T, T> adjust = null
            , Action<T, T> before = null
            , Action<T> after = null
            , Action final = null
            )
        {
            if (adjust != null)
            {
                // If adjust throws, the error is logged and the unadjusted value goes on to the
                // equality check.
                try { value = adjust(value); }
                catch(Exception err) { Log.Error("NotifyObject - adjust: " + err?.ToString()); }
            }

            // Static Equals accepts a null field or value; with field 3 and value 3, nothing is
            // assigned, no hook runs and no event is raised.
            if (Equals(field, value)) return;

            Coerce(ref field, value, propertyName, before, after, final);
        }

        /// <summary>
        /// Unlike Update, this assigns the field and raises the event even when the value is
        /// unchanged.
        /// </summary>
        public void Coerce<T>(ref T field, T value
            , [CallerMemberName] string propertyName = null
            , Action<T, T> before = null
            , Action<T> after = null
            , Action final = null
            )
        {
            // before receives the old field and the new value while the field still holds the old
            // one.
            if (before != null) { try { before(field, value); } catch (Exception err) { Log.Error("NotifyObject - before" + err?.ToString()); } }
            field = value;
            if (after != null) { try { after(value); } catch (Exception err) { Log.Error("NotifyObject - after" + err?.ToString()); } }
            RaisePropertyChanged(propertyName);
            if (final != null) { try { final(); } catch (Exception err) { Log.Error("NotifyObject - final" + err?.ToString()); } }
        }

        /// <summary>
        /// Update with the property named by an expression such as () => Name.
        /// </summary>
        public void Update<T>(ref T field, T value, Expression<Func<T>> property
            , Func<T, T> adjust = null
            , Action<T, T> before = null
            , Action<T> after = null
            , Action final = null
            ) => Update(ref field, value, GetPropertyName(property), adjust, before, after, final);

        /// <summary>
        /// Coerce with the property named by an expression such as () => Name.
        /// </summary>
        public void Coerce<T>(ref T field, T value, Expression<Func<T>> property
            , Action<T, T> before = null
            , Action<T> after = null
            , Action final = null
            ) => Coerce(ref field, value, GetPropertyName(property), before, after, final);

        /// <summary>
        /// A body that is not a member access, such as a method call, yields null, and the event
        /// then carries a null name.
        /// </summary>
        private static string GetPropertyName<T>(Expression<Func<T>> property)
            => (property?.Body as MemberExpression)?.Member.Name;

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
           => RaisePropertyChanged(this, propertyName);

        public void RaisePropertyChanged(params string[] propertyNames)
        {
            // Each name raises its own event, in the order given.
            foreach (var name in propertyNames)
            {
                RaisePropertyChanged(this, name);
            }
        }

        /// <summary>
        /// sender lets the event report an object other than this as its source.
        /// </summary>
        public void RaisePropertyChanged(object sender, [CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 按属性表达式通知，如 RaisePropertyChanged(() => Name, () => Count)
        /// </summary>
        public void RaisePropertyChanged(params System.Linq.Expressions.Expression<Func<object>>[] properties)
        {
            foreach (var property in properties)
            {
                // A value-type property arrives wrapped in a boxing conversion.
                var body = property.Body is System.Linq.Expressions.UnaryExpression unary ? unary.Operand : property.Body;
                RaisePropertyChanged(this, (body as System.Linq.Expressions.MemberExpression)?.Member.Name);
            }
        }
    }
}
