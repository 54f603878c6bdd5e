/*
 * Builds, for one object instance, an ordered list of database column mappings. Each mapping is
 * either bound to a property or field of that object through a lambda such as x => x.Id, or holds
 * a fixed value. Bound mappings read and write the member through reflection each time Value is
 * used, so they follow the object's current state. Flags for key, insert-only and auto-increase
 * columns are packed with the Toggle helper and unpacked into booleans by each field map.
 * Enumerating the map yields mappings in the order they were added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Rentara.Domain
{
    public class NBDbObjectMap<TObject> : IEnumerable<NBDbObjectFieldMap<TObject>>
    {
        /// <summary>
        /// The instance that every mapping created here binds to; mappings built elsewhere and
        /// passed in may bind to another one.
        /// </summary>
        private readonly TObject obj;
        private List<NBDbObjectFieldMap<TObject>> fields = new List<NBDbObjectFieldMap<TObject>>();

        public NBDbObjectMap(TObject obj)
        {
            this.obj = obj;
        }

        public void Add(string dbField, Expression<Func<TObject, object>> objectProperty, bool isKey = false, bool onlyOnInsert = false, bool incOnInsert = false)
        {
            // Each Toggle sets its flag when the bool is true and clears it otherwise; e.g. isKey
            // true with the rest false gives just Key.
            fields.Add(new NBDbObjectFieldMap<TObject>(obj, dbField, objectProperty, NBDbObjectMapFlags.None.Toggle(NBDbObjectMapFlags.Key, isKey).Toggle(NBDbObjectMapFlags.OnlyOnInsert, onlyOnInsert).Toggle(NBDbObjectMapFlags.AutoIncrease, incOnInsert)));
        }

        public void Add(string dbField, Expression<Func<TObject, object>> objectProperty, NBDbObjectMapFlags flags)
        {
            fields.Add(new NBDbObjectFieldMap<TObject>(obj, dbField, objectProperty, flags));
        }

        public void Add(string dbField, object value, NBDbObjectMapFlags flags)
        {
            // A lambda literal cannot convert to object, so this branch only sees an expression
            // tree passed as an already built Expression value.
            if (value is Expression<Func<TObject, object>>)
                fields.Add(new NBDbObjectFieldMap<TObject>(obj, dbField, value as Expression<Func<TObject, object>>, flags));
            else
            {
                // AutoIncrease is rejected for fixed values; only mappings bound to a member may
                // carry it.
                if (flags.HasFlag(NBDbObjectMapFlags.AutoIncrease))
                    throw new Exception("Value needs to be an expression when the AutoIncrease flag is set.");
                
                fields.Add(new NBDbObjectFieldMap<TObject>(obj, dbField, value, flags));
            }
        }

        public void Add(string dbField, object value, bool isKey = false, bool onlyOnInsert = false)
        {
            // This overload cannot set AutoIncrease; the flags overload is needed for that.
            fields.Add(new NBDbObjectFieldMap<TObject>(obj, dbField, value, NBDbObjectMapFlags.None.Toggle(NBDbObjectMapFlags.Key, isKey).Toggle(NBDbObjectMapFlags.OnlyOnInsert, onlyOnInsert)));
        }

        public void Add(string dbField, object value, Type dataType, bool isKey = false, bool onlyOnInsert = false)
        {
            // dataType sets the type that GetNonNullValue instantiates when the value is null.
            fields.Add(new NBDbObjectFieldMap<TObject>(obj, dbField, value, NBDbObjectMapFlags.None.Toggle(NBDbObjectMapFlags.Key, isKey).Toggle(NBDbObjectMapFlags.OnlyOnInsert, onlyOnInsert), dataType));
        }

        public void Add(NBDbObjectFieldMap<TObject> fieldMap)
        {
            fields.Add(fieldMap);
        }

        public void AddBatch(params NBDbObjectFieldMap<TObject>[] fieldMappings)
        {
            foreach (var f in fieldMappings)
                fields.Add(f);
        }

        public IEnumerator<NBDbObjectFieldMap<TObject>> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return fields.GetEnumerator();
        }
    }


    /// <summary>
    /// Binds one column name either to a member of obj or to a fixed value, and exposes the flags
    /// as booleans.
    /// </summary>
    public class NBDbObjectFieldMap<TObject>
    {
        private readonly TObject obj;

        /// <summary>
        /// Null for fixed-value mappings. When set, its body must be a member access, possibly
        /// wrapped in a conversion, or else Value reads null and writes nothing.
        /// </summary>
        private Expression<Func<TObject, object>> expression = null;

        public string DbFieldName { get; }

        public bool IsKey { get; private set; } = false;

        public bool OnlyOnInsert { get; private set; } = false;

        public bool AutoIncreaseOnInsert { get; private set; } = false;

        public bool AutoIncreaseWithoutWhere { get; private set; } = false;

        public object Value
        {
            get
            {
                // For member mappings, each read fetches the member anew and caches it in _value;
                // fixed mappings return what was stored.
                if (isExpression)
                {
                    _value = GetValue();
                }
                return _value;
            }
            set
            {
                // Stored in both cases; for member mappings it is also written to the object
                // through reflection, which throws if the type does not fit the member.
                _value = value;

                if (isExpression)
                    SetValue(value);
            }
        }

        /// <summary>
        /// The member's declared type unless a dataType argument overrides it; null for fixed
        /// values when no dataType is given.
        /// </summary>
        public Type DataType { get; } = null;

        private readonly bool isExpression = false;

        private object _value;

        private MemberInfo _memberInfo = null;


        private NBDbObjectFieldMap(TObject obj, string dbField)
        {
            this.obj = obj;

            DbFieldName = dbField;
        }

        /// <summary>
        /// The public expression constructor runs this first and may then replace DataType.
        /// </summary>
        private NBDbObjectFieldMap(TObject obj, string dbField, Expression<Func<TObject, object>> expression)
            : this(obj, dbField)
        {
            this.expression = expression;
            isExpression = true;

            DataType = GetExpressionType();
        }

        public NBDbObjectFieldMap(TObject obj, string dbField, Expression<Func<TObject, object>> expression, NBDbObjectMapFlags flags, Type dataType = null)
            : this(obj, dbField, expression)
        {
            SetFlags(flags);

            if (dataType != null)
                DataType = dataType;
        }

        /// <summary>
        /// value decides the kind of mapping: an expression tree binds to a member, and anything
        /// else, including null, becomes a fixed value.
        /// </summary>
        public NBDbObjectFieldMap(TObject obj, string dbField, object value, NBDbObjectMapFlags flags, Type dataType = null)
            : this(obj, dbField)
        {
            SetFlags(flags);

            if (dataType != null)
                DataType = dataType;

            if (value is Expression<Func<TObject, object>>)
            {
                // Must be assigned before GetExpressionType runs, since GetMemberInfo reads it.
                expression = value as Expression<Func<TObject, object>>;

                // An explicit dataType wins over the member's type.
                DataType = dataType ?? GetExpressionType();

                isExpression = true;
            }
            else
            {
                _value = value;
                isExpression = false;
            }
        }

        private void SetFlags(NBDbObjectMapFlags flags)
        {
            IsKey = flags.HasFlag(NBDbObjectMapFlags.Key);

            OnlyOnInsert = flags.HasFlag(NBDbObjectMapFlags.OnlyOnInsert);

            AutoIncreaseOnInsert = flags.HasFlag(NBDbObjectMapFlags.AutoIncrease);

            AutoIncreaseWithoutWhere = flags.HasFlag(NBDbObjectMapFlags.AutoIncreaseWithoutWhere);
        }

        /// <summary>
        /// When Value is null, falls back to a new instance of DataType, with arrays created at
        /// length zero; e.g. byte[] gives an empty array, while string, which has no parameterless
        /// constructor, throws inside and yields null.
        /// </summary>
        public object GetNonNullValue()
        {
            if (Value != null)
                return Value;

            if (DataType != null)
            {
                try
                {
                    return DataType.IsArray ? Activator.CreateInstance(DataType, new object[] { 0 }) : Activator.CreateInstance(DataType);
                }
                catch
                {
                    // ignored
                }
            }
            return null;
        }

        /// <summary>
        /// Because the lambda returns object, a value-type member arrives wrapped in a boxing
        /// conversion; e.g. x =&gt; x.Id with an int Id has a UnaryExpression body whose operand is
        /// the member access. A found member is cached, and a null result is looked up again on
        /// each call.
        /// </summary>
        private MemberInfo GetMemberInfo()
        {
            if (_memberInfo == null)
            {
                _memberInfo = (expression.Body as MemberExpression)?.Member;
                if (_memberInfo == null)
                {
                    var unaryExpression = expression.Body as UnaryExpression;
                    if (unaryExpression != null)
                        _memberInfo = (unaryExpression.Operand as MemberExpression)?.Member;
                }
            }
            return _memberInfo;
        }

        private object GetValue()
        {
            var memberInfo = GetMemberInfo();
            // Only properties and fields are handled; any other member yields null.
            if (memberInfo is PropertyInfo propertyInfo)
            {
                return propertyInfo.GetValue(obj);
            }
            else if (memberInfo is FieldInfo fieldInfo)
            {
                return fieldInfo.GetValue(obj);
            }
            return null;
        }

        /// <summary>
        /// A member that is neither a property nor a field is not written.
        /// </summary>
        private void SetValue(object value)
        {
            var memberInfo = GetMemberInfo();
            if (memberInfo is PropertyInfo propertyInfo)
            {
                propertyInfo.SetValue(obj, value);
            }
            else if (memberInfo is FieldInfo fieldInfo)
            {
                fieldInfo.SetValue(obj, value);
            }
        }

        private Type GetExpressionType()
        {
            var memberInfo = GetMemberInfo();
            if (memberInfo is PropertyInfo propertyInfo)
            {
                return propertyInfo.PropertyType;
            }
            else if (memberInfo is FieldInfo fieldInfo)
            {
                return fieldInfo.FieldType;
            }
            return null;
        }

    }
}
