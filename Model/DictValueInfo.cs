/*
 * Carries one dictionary value row under its KeyID; every field starts at zero or null.
 */
using System;

namespace Model
{
    [Serializable]
    public class DictValueInfo
    {
        public int ValueID { get; set; }
        public int KeyID { get; set; }
        public string ValueName { get; set; }
        public string Remark { get; set; }
    }
}
