/*
 * Copies string values from a dictionary into the fields and properties of a type, matching member
 * names exactly. Enums are parsed case-insensitively; other types go through Convert.ChangeType.
 * Any conversion that throws is swallowed and leaves the member unchanged. DumpObjectToDictionary
 * does the reverse, writing each member's ToString under its name. Both directions skip the same
 * kinds of members, so a dump can be fed back to the loader.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DRARITEC.BuildUtils
{    
    public class ReflectionUtils
    {
        /// <summary>
        /// Uses the runtime type of obj with Instance and Public flags; obj must not be null.
        /// </summary>
        public static void InitObjectFromDictionary(object obj, Dictionary<string, string> dict)
        {
            InitObjectFromDictionary(obj.GetType(), obj, dict, BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// For static members, pass obj as null together with BindingFlags.Static. Fields marked
        /// NonSerialized and const fields are skipped. Members with no matching key keep their
        /// current value.
        /// </summary>
        public static void InitObjectFromDictionary(Type type, object obj, Dictionary<string, string> dict, BindingFlags bindingAttr)
        {
            var fields = type.GetFields(bindingAttr);
            foreach (var field in fields)
            {
                if (field.IsNotSerialized || field.IsLiteral) continue;

                string rawValue = string.Empty;
                if (!dict.TryGetValue(field.Name, out rawValue)) continue;

                var fieldType = field.FieldType;
                if (fieldType.IsEnum)
                {
                    // A default instance only carries the enum type into TryParseEnum. For an enum
                    // that default is the value 0, which is replaced only when parsing succeeds.
                    object enumValue = CreateTypeInstance(fieldType);
                    if (TryParseEnum(ref enumValue, rawValue, true))
                        field.SetValue(obj, enumValue);
                }
                else
                {
                    // The starting value's runtime type picks the conversion target. For example,
                    // an int field gets a boxed 0, and "42" becomes 42.
                    object val = CreateTypeInstance(fieldType);
                    if (TryConvertType(rawValue, ref val))
                        field.SetValue(obj, val);
                }
            }

            var properties = type.GetProperties(bindingAttr);
            foreach (var prop in properties)
            {
                // Only properties with both a getter and a setter are written, the same filter
                // that DumpObjectToDictionary applies.
                if (!prop.CanWrite || !prop.CanRead) continue;

                string rawValue = string.Empty;
                if (!dict.TryGetValue(prop.Name, out rawValue)) continue;

                Type propType = prop.PropertyType;
                if (propType.IsEnum)
                {
                    object enumValue = CreateTypeInstance(propType);
                    if (TryParseEnum(ref enumValue, rawValue, true))
                        prop.SetValue(obj, enumValue, null);
                }
                else
                {
                    object val = CreateTypeInstance(propType);
                    if (TryConvertType(rawValue, ref val))
                        prop.SetValue(obj, val, null);
                }
            }
        }

        /// <summary>
        /// The caller supplies the dictionary; existing keys are overwritten and other keys are
        /// left alone.
        /// </summary>
        public static void DumpObjectToDictionary(object obj, ref Dictionary<string, string> dict)
        {
            DumpObjectToDictionary(obj.GetType(), obj, ref dict);
        }

        public static void DumpObjectToDictionary(Type type, object obj, ref Dictionary<string, string> dict, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public)
        {
            var fields = type.GetFields(bindingAttr);
            foreach (var field in fields)
            {
                if (field.IsNotSerialized || field.IsLiteral) continue;

                object rawVal = field.GetValue(obj);
                // A null member value is stored as a null entry rather than being skipped.
                dict[field.Name] = rawVal != null ? rawVal.ToString() : null;
            }

            var properties = type.GetProperties(bindingAttr);
            foreach (var prop in properties)
            {
                if (!prop.CanRead) continue;
                if (!prop.CanWrite) continue;

                object rawVal = prop.GetValue(obj, null);
                dict[prop.Name] = rawVal != null ? rawVal.ToString() : null;
            }
        }

        /// <summary>
        /// The enum type is read from variable, so it must already hold a boxed value of that enum.
        /// On failure variable keeps its old value and the method returns false.
        /// </summary>
        public static bool TryParseEnum(ref object variable, string value, bool ignoreCase = false)
        {
            try
            {
                variable = Enum.Parse(variable.GetType(), value, ignoreCase);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The target type comes from to, so to must be non-null. A null from counts as success and
        /// leaves to unchanged.
        /// </summary>
        public static bool TryConvertType(object from, ref object to)
        {
            try
            {
                if (from != null)
                {
                    to = Convert.ChangeType(from, to.GetType());
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// string has no parameterless constructor, so it gets "". Other types go through
        /// Activator.CreateInstance, which yields a default for value types and needs a public
        /// parameterless constructor otherwise.
        /// </summary>
        public static object CreateTypeInstance(Type type)
        {
            if (type == typeof(string)) return string.Empty;

            return Activator.CreateInstance(type);
        }
    }
}
