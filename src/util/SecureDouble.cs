/*
 * Stores a double as its eight bytes XORed with a random eight-byte key, so the plain bytes are
 * not kept in a field. Every write first swaps two random key bytes and then re-encodes. Value
 * decodes the bytes on each read. Add and Subtract decode the value, apply the change and encode
 * it again, so each of them also reshuffles the key.
 */
using System;

namespace aldetor.util
{
    public class SecureDouble
    {
        // This gets encrypted
        private byte[] data = new byte[8];
        private byte[] key = new byte[8];

        public SecureDouble()
        {
            // Create a key
            generateKey();
        }

        public SecureDouble(double _val)
        {
            // Create a key
            generateKey();
            // Encrypt the data
            encrypt(_val);
        }

        /// <summary>
        /// Fills each key byte with a value from 0 to 255, because the integer Random.Range
        /// excludes 256.
        /// </summary>
        private void generateKey()
        {
            for(int i=0; i<key.Length; i++)
            {
                key[i] = (byte)UnityEngine.Random.Range(0, 256);
            }
        }
        
        /// <summary>
        /// Swaps two random key positions (the same index is possible, and then nothing changes)
        /// before XORing the bytes. The data is always rewritten with the changed key, so the two
        /// stay matched for decrypt.
        /// </summary>
        private void encrypt(double _val)
        {
            int idx1 = UnityEngine.Random.Range(0, key.Length);
            int idx2 = UnityEngine.Random.Range(0, key.Length);
            byte bo1 = key[idx1];
            key[idx1] = key[idx2];
            key[idx2] = bo1;
            byte[] tmp = System.BitConverter.GetBytes(_val);
            for (int j = 0; j < 8; j++)
            {
                data[j] = (byte)(tmp[j] ^ key[j]);
            }
        }

        /// <summary>
        /// XOR with the same key undoes the encoding byte by byte, and the eight bytes are then
        /// read back as a double.
        /// </summary>
        private double decrypt()
        {
            byte[] tmp = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                tmp[i] = (byte)(data[i] ^ key[i]);
            }
            return BitConverter.ToDouble(tmp, 0);
        }

        public double Value
        {
            get
            {
                return decrypt();
            }
        }

        public void SetValue(double _val)
        {
            encrypt(_val);
        }

        /// <summary>
        /// Decodes, adds and re-encodes, which leaves the key reshuffled.
        /// </summary>
        public void Add(double _val)
        {
            encrypt(decrypt() + _val);
        }

        public void Subtract(double _val)
        {
            encrypt(decrypt() - _val);
        }
    }
}
