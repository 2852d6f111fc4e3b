// An int kept XOR-masked in memory (cheat protection), saved as its masked fields.
using System;
using UnityEngine;

namespace Protection
{
    [Serializable]
    struct intCS
    {
        /// <summary>
        /// Shared by every intCS and advanced by each Set, separately from the salt in floatCS.
        /// </summary>
        static int salt = 0x5A3C1F7;
        [SerializeField] int m_value;
        [SerializeField] int m_key;

        public intCS(int value)
        {
            m_value = 0;
            m_key = 0;
            Set(value);
        }

        public int Get()
        {
            // XOR with the stored key restores the plain value.
            return m_value ^ m_key;
        }

        public void Set(int value)
        {
            salt = salt * 1103515245 + 12345;
            m_key = salt;
            m_value = value ^ m_key;
        }

        public static implicit operator int(intCS v)
        {
            return v.Get();
        }

        /// <summary>
        /// Every assignment from an int builds a new value with a freshly drawn key.
        /// </summary>
        public static implicit operator intCS(int v)
        {
            return new intCS(v);
        }

        /// <summary>
        /// Converts to the plain decimal text of the value, not to the masked fields.
        /// </summary>
        public static implicit operator string(intCS v)
        {
            return v.ToString();
        }

        public override string ToString()
        {
            return Get().ToString();
        }
    }
}
