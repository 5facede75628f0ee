using System.Collections.Generic;
using System.Linq;

namespace DynamicArrayNamespace
{
    /// <summary>
    /// A UniData-style dynamic array: fields numbered from 1, separated by the attribute mark
    /// (char 254).
    /// </summary>
    public class DynamicArray
    {
        private const char AM = '\u00FE';
        private string _value = "";

        /// <summary>
        /// The field at a 1-based position; reading past the end gives "", writing past the end
        /// adds empty fields up to it.
        /// </summary>
        public DynamicArrayField Field(int index)
        {
            return new DynamicArrayField(this, index);
        }

        /// <summary>
        /// The number of fields; an empty array has none.
        /// </summary>
        public int Count()
        {
            return this._value.Length == 0 ? 0 : this._value.Split(AM).Length;
        }

        internal string GetField(int index)
        {
            string[] fields = this._value.Split(AM);
            return index >= 1 && index <= fields.Length ? fields[index - 1] : "";
        }

        internal void SetField(int index, string value)
        {
            List<string> fields = this._value.Length == 0 ? new List<string>() : this._value.Split(AM).ToList();
            while (fields.Count < index)
            {
                fields.Add("");
            }
            fields[index - 1] = value ?? "";
            this._value = string.Join(AM.ToString(), fields);
        }
    }

    /// <summary>
    /// One field of a DynamicArray, read and written in place.
    /// </summary>
    public class DynamicArrayField
    {
        private readonly DynamicArray _array;
        private readonly int _index;

        internal DynamicArrayField(DynamicArray array, int index)
        {
            this._array = array;
            this._index = index;
        }

        public string StringValue
        {
            get => this._array.GetField(this._index);
            set => this._array.SetField(this._index, value);
        }

        public static explicit operator string(DynamicArrayField field)
        {
            return field.StringValue;
        }
    }
}
