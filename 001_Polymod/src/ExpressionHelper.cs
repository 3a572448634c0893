/*
 * Builds IInvoker objects that read and write one named property or field through delegates
 * compiled from expression trees. The public CreateInvoker overloads pass the declaring type,
 * member type, name and a read-only flag to a private overload, which creates a SimpleInvoker
 * closed over those types by reflection. Each invoker compiles its getter and setter lazily on
 * first use. The non-generic IInvoker members unwrap an IModel to its underlying value before
 * calling the typed ones.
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
            {
                throw new ArgumentNullException("propertyInfo");
            }
            // A property with no set accessor is read-only, so its SetValue throws before
            // compiling anything.
            return CreateInvoker(propertyInfo.ReflectedType,propertyInfo.PropertyType,propertyInfo.Name,!propertyInfo.CanWrite);
        }

        public static IInvoker CreateInvoker(FieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }
            // IsInitOnly marks readonly fields, which become read-only invokers.
            return CreateInvoker(fieldInfo.ReflectedType, fieldInfo.FieldType, fieldInfo.Name, fieldInfo.IsInitOnly);
        }

        private static IInvoker CreateInvoker(Type t, Type r, String name,Boolean isReadonly)
        {
            Type genericInvokerType = typeof(SimpleInvoker<,>).MakeGenericType(t, r);
            // The arguments must match SimpleInvoker's (String, Boolean) constructor, which
            // Activator picks by their runtime types.
            return (IInvoker)Activator.CreateInstance(genericInvokerType, name,isReadonly);
        }

        private class SimpleInvoker<T, R> : IInvoker
        {       
            /// <summary>
            /// volatile lets the unlocked null check see a delegate published by another thread;
            /// the second check under _synclock keeps two threads from compiling it twice.
            /// </summary>
            private volatile Func<T, R> _getter;
            private volatile Action<T, R> _setter;

            private String _name;
            private Boolean _isReadonly;

            private readonly Object _synclock = new object();

            public SimpleInvoker(String name,Boolean isReadonly)
            {
                this._name = name;
                this._isReadonly = isReadonly;
            }


            public R GetValue(T target)
            {
                if (_getter == null)
                {
                    lock (_synclock)
                    {
                        if (_getter == null)
                        {
                            var parameter = Expression.Parameter(typeof(T), "p");
                            var body = Expression.PropertyOrField(parameter, this._name);
                            var lambda = Expression.Lambda(body, parameter);
                            _getter = (Func<T, R>)lambda.Compile();
                        }
                    }
                }
                return _getter(target);
            }

            public void SetValue(T target, R value)
            {
                // Checked before compiling, so a read-only invoker never builds a setter.
                if (_isReadonly)
                {
                    throw new InvalidOperationException(string.Format("Invoker for '{0}' is readonly.",_name));
                }
                if (_setter == null)
                {
                    lock (_synclock)
                    {
                        if (_setter == null)
                        {
                            var parameter = Expression.Parameter(typeof(T), "p");
                            var valueParameter = Expression.Parameter(typeof(R), "v");
                            var member = Expression.PropertyOrField(parameter, this._name);
                            var body = Expression.Assign(member, valueParameter);
                            var lambda = Expression.Lambda<Action<T, R>>(body, parameter, valueParameter);
                            _setter = lambda.Compile();
                        }
                    }
                }
                _setter(target, value);
            }

            Object IInvoker.GetValue(IModel target)
            {
                // Casts the model's wrapped value to T; a model wrapping another type throws
                // InvalidCastException.
                return (Object)GetValue((T)target.GetValue());
            }

            void IInvoker.SetValue(IModel target, Object value)
            {
                // Casting null to a value-type R throws; for a reference type R, null passes
                // through.
                SetValue((T)target.GetValue(), (R)value);
            }

            public Type ReturnType
            {
                get { return typeof(R); }
            }

            public Boolean IsReadonly
            {
                get { return _isReadonly; }
            }

            public String Name
            {
                get { return _name; }
            }

            IInvoker IInvoker.Clone()
            {
                return Clone();
            }

            public IInvoker Clone()
            {
                // The copy shares any delegates already compiled; a delegate that is still null is
                // compiled separately by each copy.
                SimpleInvoker<T, R> copy = new SimpleInvoker<T, R>(this._name, _isReadonly);
                copy._getter = this._getter;
                copy._setter = this._setter;
                return copy;
            }
        }
    }
}
