/*
 * Holds a named setting with an optional id and a value typed by T, with explicit conversions to
 * and from the non-generic Setting, whose Value is object.
 */
using System;

namespace CalmeRel.Models
{
    public class Setting<T> : IEntity
    {
        public Setting()
        {

        }

        public Setting(string name, T value = default)
        {
            Name = name;
            Value = value;
        }

        public Nullable<System.Int64> Id { get; set; }

        public string Name { get; set; }

        public T Value { get; set; }


        public static explicit operator Setting<T>(Setting setting)
        {

            if (setting == null)
                return null;

            // A null Value becomes default(T); otherwise the cast unboxes, so a boxed int read as
            // Setting<long> throws InvalidCastException.
            return new Setting<T>()
            {
                Id = setting.Id,
                Name = setting.Name,
                Value = setting.Value != null ? (T)setting.Value : default(T)
            };
        }

        public static explicit operator Setting(Setting<T> setting)
        {
            return new Setting()
            {
                Id = setting.Id,
                Name = setting.Name,
                Value = setting.Value
            };
        }
    }

    /// <summary>
    /// Non-generic form whose Value is object; Setting&lt;T&gt; converts to and from it.
    /// </summary>
    public class Setting : Setting<object>
    {
        public Setting()
        {

        }

        public Setting(string name, object value = null) : base(name, value)
        {
        }
    }
}
