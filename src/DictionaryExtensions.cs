/*
 * Renames a key in a Dictionary and then, through reflection, writes the new key as text into a
 * public field named Create on the moved value.
 */
using System;
using System.Collections.Generic;

namespace TaskReport
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Moves the value stored under oldKey to newKey.
        /// </summary>
        public static bool ChangeKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            // Returns false and leaves the dictionary unchanged when oldKey is absent or newKey is
            // already taken, so renaming a key to itself also returns false.
            if (!dict.ContainsKey(oldKey) || dict.ContainsKey(newKey))
            {
                return false;
            }

            TValue value = dict[oldKey];
            dict.Remove(oldKey);
            dict[newKey] = value;

            try
            {
                // Any exception here is caught and ignored, so the rename still returns true. For
                // example, a TValue with no public Create field makes GetField return null and the
                // next line throw.
                var createField = typeof(TValue).GetField("Create");
                createField.SetValue(value, Convert.ToString(newKey));
            }
            catch (Exception ex)
            {

            }

            return true;
        }
    }
}
