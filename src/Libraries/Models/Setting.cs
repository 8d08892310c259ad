using System;

namespace CalmeRel.Libraries.Models
{
    public class Setting
    {
        private string _name;

        public string Name
        {
            get
            {
                // Reading Name throws until a non-empty value is set, including after the
                // parameterless constructor.
                if (string.IsNullOrEmpty(_name))
                {
                    throw new ApplicationException("Property [Name] in class [Setting] is null or empty");
                }

                return _name;
            }
            set => _name = value;
        }
    }

    /// <summary>
    /// Instance of this type can hold setting values of any type.
    /// </summary>
    /// <typeparam name="T">This is a generic type, parameter of which will be applied to <see cref="Value"/> property.</typeparam>
    public class Setting<T> : Setting
    {
        private T _value;

        public T Value
        {
            get => _value;
            set => _value = value;
        }

        public Setting()
        {
        }

        public Setting(string name, object obj = null)
        {
            Name = name;
            // Throws InvalidCastException if obj is not a T. Null for a non-nullable value type T
            // also throws.
            Value = (T)obj;
        }
    }
}
