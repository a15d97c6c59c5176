/*
 * Json.NET contract resolver that stops chosen properties of chosen types from being written; call
 * Ignore on it before serializing with it.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;


    public class IgnorableSerializerContractResolver : DefaultContractResolver
    {
        protected readonly Dictionary<Type, HashSet<string>> Ignores;

        public IgnorableSerializerContractResolver()
        {
            Ignores = new Dictionary<Type, HashSet<string>>();
        }

        /// <summary>
        /// Calling with no names still registers the type with an empty set, which IsIgnored reads
        /// as an instruction to ignore every property of that type.
        /// </summary>
        public void Ignore(Type type, params string[] propertyName)
        {
            if(!Ignores.ContainsKey(type))
            {
                Ignores[type] = new HashSet<string>();
            }

            foreach (var pn in propertyName)
            {
                Ignores[type].Add(pn);
            }
        }

        public bool IsIgnored(Type type, string propertyName)
        {
            if (!Ignores.ContainsKey(type))
                return false;

            if (Ignores[type].Count == 0)
                return true;

            return Ignores[type].Contains(propertyName);
        }

        /// <summary>
        /// Matches on the declaring type and the JSON property name, so an inherited property must
        /// be registered under its base type.
        /// </summary>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            if (IsIgnored(property.DeclaringType, property.PropertyName))
            {
                property.ShouldSerialize = instance => { return false; };
            }

            return property;
        }
    }
