/*
 * Reflection helpers that find a loaded type by its short name across every assembly in the app
 * domain, and that collect the fields a type declares along its inheritance chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityCommon.Util
{
    public class TypeUtility
    {
        /// <summary>
        /// Walks assemblies and their types in enumeration order and returns the first whose Name,
        /// without namespace, matches exactly. Two types sharing a short name resolve to whichever
        /// is met first, and null is returned when nothing matches.
        /// </summary>
        public static Type GetTypeByName(string name)
        {
            foreach (var currentAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in currentAssembly.GetTypes())
                {
                    if (type.Name == name)
                        return type;
                }
            }

            return null;
        }

        public static List<FieldInfo> GetFields(Type type)
        {
            var retVal = new List<FieldInfo>();

            while (type != null)
            {
                // DeclaredOnly takes just this level's own fields, so each step up the chain adds
                // only new fields and none is listed twice.
                retVal.AddRange(type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly));

                bool isMonoObject = false;

                // The walk stops before object and UnityEngine.Object, so fields declared on those
                // roots are never included.
                if (isMonoObject == false && type.BaseType != null && (type.BaseType != typeof(object) && type.BaseType != typeof(UnityEngine.Object)))
                {
                    type = type.BaseType;
                }
                else
                {
                    break;
                }
            }

            return retVal;
        }
    }
}
