// A float kept XOR-masked in memory (cheat protection), saved as its masked fields.
using System;
using UnityEngine;

namespace Protection
{
    [Serializable]
    struct floatCS
    {
        /// <summary>
        /// Shared by every floatCS, and each Set advances it, so values get a fresh key on every
        /// write.
        /// </summary>
        static int salt = 0x3B9ACA7;
        [SerializeField] int m_value;
        [SerializeField] int m_key;

        public floatCS(float value)
        {
            m_value = 0;
            m_key = 0;
            Set(value);
        }

        public float Get()
        {
            // XOR removes the key from the stored bits, and the bits are then reinterpreted as a
            // float.
            return BitConverter.Int32BitsToSingle(m_value ^ m_key);
        }

        public void Set(float value)
        {
            // Each write draws a new key, so the masked value changes even when the same number is
            // stored again.
            salt = salt * 1103515245 + 12345;
            m_key = salt;
            m_value = BitConverter.SingleToInt32Bits(value) ^ m_key;
        }

        public static implicit operator float(floatCS v)
        {
            return v.Get();
        }

        public override string ToString()
        {
            return Get().ToString();
        }
    }
}
