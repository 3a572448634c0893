/*
 * Builds IInvoker objects that read and write a named property or field. Reflection closes
 * SimpleInvoker<T, R> over the declaring type and the member type. That invoker compiles a getter
 * or setter lambda on first use under double-checked locking and caches it. Its IInvoker members
 * take a model and act on the object the model wraps.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Polymod
{
    internal class ExpressionHelper
    {
        public static IInvoker CreateInvoker(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
                throw new ArgumentNullException("propertyInfo");

            return
                CreateInvoker(
                    propertyInfo.ReflectedType,
                    propertyInfo.PropertyType,
                    propertyInfo.Name,
                    !propertyInfo.CanWrite);
        }

        public static IInvoker CreateInvoker(FieldInfo fieldInfo)
        {
            if (fieldInfo == null)
                throw new ArgumentNullException("propertyInfo");

            return
                CreateInvoker(
                    fieldInfo.ReflectedType,
                    fieldInfo.FieldType,
                    fieldInfo.Name,
                    fieldInfo.IsInitOnly);
        }

        private static IInvoker CreateInvoker(Type t, Type r, string name, bool isReadonly)
        {
            Type invokerType = typeof(SimpleInvoker<,>).MakeGenericType(t, r);

            return
                (IInvoker)Activator.CreateInstance(
                    invokerType,
                    name,
                    isReadonly);
        }

        class SimpleInvoker<T, R>
            : IInvoker
        {
            /// <summary>
            /// Volatile, so the unlocked null check sees a delegate that another thread wrote under
            /// the lock.
            /// </summary>
            private volatile Func<T, R> _getter;
            private volatile Action<T, R> _setter;
            private string _name;
            private bool _isReadonly;
            private readonly object _synclock = new object();

            public SimpleInvoker(string name, bool isReadonly)
            {
                _name = name;
                _isReadonly = isReadonly;
            }

            public R GetValue(T target)
            {
                if (_getter == null)
                {
                    lock (_synclock)
                    {
                        // Checked again under the lock, so two threads that both found no getter
                        // compile it only once.
                        if (_getter == null)
                        {
                            ParameterExpression parameter = Expression.Parameter(typeof(T), "p");
                            var expBody = Expression.PropertyOrField(parameter, _name);
                            Expression<Func<T, R>> expLambda = Expression.Lambda<Func<T, R>>(expBody, parameter);
                            _getter = expLambda.Compile();
                        }
                    }
                }

                return _getter(target);
            }

            public void SetValue(T target, R value)
            {
                if (_isReadonly)
                    throw new InvalidOperationException(string.Format("Invoker for '{0}' is readonly.", _name));

                if (_setter == null)
                {
                    lock (_synclock)
                    {
                        if (_setter == null)
                        {
                            ParameterExpression parameter = Expression.Parameter(typeof(T), "p");
                            ParameterExpression valueParameter = Expression.Parameter(typeof(R), "v");
                            var exp = Expression.PropertyOrField(parameter, _name);
                            // Assign makes the compiled action equivalent to (p, v) => p.Name = v.
                            var expBody = Expression.Assign(exp, valueParameter);
                            Expression<Action<T, R>> expLambda = Expression.Lambda<Action<T, R>>(expBody, parameter, valueParameter);
                            _setter = expLambda.Compile();
                        }
                    }
                }

                _setter(target, value);
            }

            object IInvoker.GetValue(IModel target)
            {
                // The model's wrapped object must be a T, or the cast throws InvalidCastException.
                return this.GetValue((T)target.GetValue());
            }

            void IInvoker.SetValue(IModel target, object value)
            {
                this.SetValue((T)target.GetValue(), (R)value);
            }

            public Type ReturnType
            {
                get { return typeof(R); }
            }

            public bool IsReadonly
            {
                get { return _isReadonly; }
            }

            public string Name
            {
                get { return _name; }
            }



            IInvoker IInvoker.Clone()
            {
                return this.Clone();
            }

            public IInvoker Clone()
            {
                // The copy shares any delegates already compiled. A delegate not yet compiled is
                // compiled separately by each copy, under its own lock.
                SimpleInvoker<T, R> copy = new SimpleInvoker<T, R>(this._name, this._isReadonly);
                copy._getter = this._getter;
                copy._setter = this._setter;
                return copy;
            }
        }
    }



}
