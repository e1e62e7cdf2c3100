using System;
using System.Collections.Generic;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base of entities that carry named string attributes besides their columns. The store keeps
    /// them as SerializerData (see GetSerializerData and SetSerializerData).
    /// </summary>
    [Serializable]
    public class ExtendedAttributes : SPBEntity
    {
        private Dictionary<string, string> extendedAttributes = new Dictionary<string, string>();

        /// <summary>
        /// Sets an attribute; a null or empty value removes it.
        /// </summary>
        public void SetExtendedAttribute(string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                extendedAttributes.Remove(name);
            else
                extendedAttributes[name] = value;
        }

        /// <summary>
        /// The attribute converted to T, or defaultValue when it is not set.
        /// </summary>
        public T GetExtendedAttribute<T>(string name, T defaultValue)
        {
            string value;
            if (!extendedAttributes.TryGetValue(name, out value))
                return defaultValue;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// The attribute, or an empty string when it is not set.
        /// </summary>
        public string GetExtendedAttribute(string name)
        {
            return GetString(name, string.Empty);
        }

        /// <summary>
        /// The attribute as a bool, or defaultValue when it is not set or not "true"/"false".
        /// </summary>
        public bool GetBool(string name, bool defaultValue)
        {
            bool result;
            string value;
            if (extendedAttributes.TryGetValue(name, out value) && bool.TryParse(value, out result))
                return result;
            return defaultValue;
        }

        public string GetString(string name, string defaultValue)
        {
            string value;
            if (!extendedAttributes.TryGetValue(name, out value))
                return defaultValue;
            return value;
        }

        /// <summary>
        /// The attribute as an int, or defaultValue when it is not set or not a number.
        /// </summary>
        public int GetInt(string name, int defaultValue)
        {
            int result;
            string value;
            if (extendedAttributes.TryGetValue(name, out value) && int.TryParse(value, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// The attributes in the store's form: Keys "Name:S:start:length:" for each attribute,
        /// Values the values one after another. No attributes give two empty strings.
        /// </summary>
        public SerializerData GetSerializerData()
        {
            StringBuilder keys = new StringBuilder();
            StringBuilder values = new StringBuilder();
            foreach (KeyValuePair<string, string> attribute in extendedAttributes)
            {
                keys.AppendFormat("{0}:S:{1}:{2}:", attribute.Key, values.Length, attribute.Value.Length);
                values.Append(attribute.Value);
            }

            SerializerData data = new SerializerData();
            data.Keys = keys.ToString();
            data.Values = values.ToString();
            return data;
        }

        /// <summary>
        /// Replaces the attributes with those read from the store's form.
        /// </summary>
        public void SetSerializerData(SerializerData data)
        {
            extendedAttributes.Clear();
            if (data == null || string.IsNullOrEmpty(data.Keys) || data.Values == null)
                return;

            string[] parts = data.Keys.Split(':');
            for (int i = 0; i + 3 < parts.Length; i += 4)
            {
                int start = int.Parse(parts[i + 2]);
                int length = int.Parse(parts[i + 3]);
                extendedAttributes[parts[i]] = data.Values.Substring(start, length);
            }
        }
    }
}
