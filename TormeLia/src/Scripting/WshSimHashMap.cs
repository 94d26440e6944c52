/*
 * Gives scripts a string-keyed map whose values may name local variables, which are resolved when
 * read.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.InteropServices;

namespace TormeLia.Scripting
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshSimHashMap : WshScriptVariable
    {
        public Dictionary<string,string> hashMap { get; set; }

        /// <summary>
        /// A value is treated as a variable name: it is wrapped as "(value)" and looked up in
        /// LocalVariables only. A hit returns strVal if non-null, else dVal; a miss returns the
        /// stored string itself; an absent key returns an empty string.
        /// </summary>
        public object mget(string objectKey)
        {
            if (hashMap.TryGetValue(objectKey, out string val))
            {
                string remoteVarStr = "(" + val + ")";
                if (SimVarCache.LocalVariables.TryGetValue(remoteVarStr, out LVarValue variableData))
                {
                    if (variableData.strVal != null) return variableData.strVal;
                    return variableData.dVal;
                }
                return val; //return strings
            }
            return "";
        }

        public void mset(string objectKey, string objectValue)
        {
            // When hashMap is unset, the write is silently dropped; an existing key is overwritten
            // rather than added twice.
            if (hashMap != null)
            {
                if (hashMap.ContainsKey(objectKey))
                {
                    hashMap[objectKey] = objectValue;
                    return;
                }
                hashMap.Add(objectKey, objectValue);
            }
        }

        public void mrem(string objectKey)
        {
            if (hashMap.ContainsKey(objectKey)) hashMap.Remove(objectKey);
        }

        public void mclr(string objectKey)
        {
            hashMap.Clear();
        }

        public int mexist(string objectKey)
        {
            // Returns 1 or 0 rather than a bool.
            return hashMap.ContainsKey(objectKey)?1:0;
        }
    }
}
