/*
 * Keeps values in seven typed lists. Push methods append to these lists, and Read methods hand the
 * values back in the same order. Each type has its own read cursor, so a reader must match the
 * push order within each type, but not across types. Reads past the end return the type's default
 * and do not throw. Vectors are stored as three floats, and a vector list is also stored as a
 * count in the int list. Nested data is flattened into the parent's lists behind a header, and
 * ReadSerializableData consumes that header to rebuild a separate instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace aldetor
{
    [System.Serializable]
    public class SerializableData
    {
        /// <summary>
        /// Saved with the data. Read it through Version, which reports any value of zero or below
        /// as 1.
        /// </summary>
        [SerializeField]
        private int version;
        
        /// <summary>
        /// Read cursors, one per list. They are not saved with the data, and ResetReader sets all
        /// of them back to zero.
        /// </summary>
        [System.NonSerialized]
        private int integerIdx;
        [System.NonSerialized]
        private int longIdx;
        [System.NonSerialized]
        private int stringIdx;
        [System.NonSerialized]
        private int gameObjectIdx;
        [System.NonSerialized]
        private int boolIdx;
        [System.NonSerialized]
        private int floatIdx;
        [System.NonSerialized]
        private int doubleIdx;

        /// <summary>
        /// Public and serialized, so callers and Unity can fill these lists directly. Each list
        /// keeps values in push order, and only its own cursor walks it.
        /// </summary>
        public List<int> Integers = new List<int>();
        public List<long> Longs = new List<long>();
        public List<string> Strings = new List<string>();
        public List<UnityEngine.Object> GameObjects = new List<UnityEngine.Object>();
        public List<bool> Bools = new List<bool>();
        public List<float> Floats = new List<float>();
        public List<double> Doubles = new List<double>();

        /// <summary>
        /// Only the version is set here. The lists start empty and every cursor starts at zero.
        /// </summary>
        public SerializableData(int _version)
        {
            this.version = _version;
        }

        /// <summary>
        /// An unset or zero version reads as 1, the same version ReadSerializableData assumes when
        /// there is no marker. For example, version 0 gives 1 and version 3 gives 3.
        /// </summary>
        public int Version
        {
            get
            {
                if (version > 0)
                    return version;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Rewinds every cursor so the stored values can be read again from the start. It leaves
        /// the lists unchanged.
        /// </summary>
        public void ResetReader()
        {
            this.integerIdx = 0;
            this.longIdx = 0;
            this.stringIdx = 0;
            this.gameObjectIdx = 0;
            this.boolIdx = 0;
            this.floatIdx = 0;
            this.doubleIdx = 0;
        }

        #region nested data

        /// <summary>
        /// Appends a marker string, then eight ints (version and the seven list counts in fixed
        /// order), then every element of each list. For example, a child with 2 ints and 1 string
        /// adds the marker and that string to Strings, and adds version,2,0,1,0,0,0,0 followed by
        /// the two ints to Integers. The child's own read cursors are ignored, and its whole lists
        /// are copied.
        /// </summary>
        public void PushSerializableData(SerializableData _data)
        {
            this.PushString("##nested_v2##");
            this.PushInt(_data.Version);
            this.PushInt(_data.Integers.Count);
            this.PushInt(_data.Longs.Count);
            this.PushInt(_data.Strings.Count);
            this.PushInt(_data.GameObjects.Count);
            this.PushInt(_data.Bools.Count);
            this.PushInt(_data.Floats.Count);
            this.PushInt(_data.Doubles.Count);
            for (int i = 0; i < _data.Integers.Count; i++)
            {
                this.PushInt(_data.Integers[i]);
            }
            for (int i = 0; i < _data.Longs.Count; i++)
            {
                this.PushLong(_data.Longs[i]);
            }
            for (int i = 0; i < _data.Strings.Count; i++)
            {
                this.PushString(_data.Strings[i]);
            }
            for (int i = 0; i < _data.GameObjects.Count; i++)
            {
                this.PushGameObject(_data.GameObjects[i]);
            }
            for (int i = 0; i < _data.Bools.Count; i++)
            {
                this.PushBool(_data.Bools[i]);
            }
            for (int i = 0; i < _data.Floats.Count; i++)
            {
                this.PushFloat(_data.Floats[i]);
            }
            for (int i = 0; i < _data.Doubles.Count; i++)
            {
                this.PushDouble(_data.Doubles[i]);
            }
        }

        /// <summary>
        /// Reverses PushSerializableData using this instance's cursors, so those cursors advance
        /// past the nested block. It must be called where the nested block was pushed relative to
        /// the other reads of each type.
        /// </summary>
        public SerializableData ReadSerializableData()
        {
            int ver = 1;
            // Peeks rather than reads, so a string is only consumed when it is the marker. Without
            // the marker, the version stays 1 and the seven counts are read straight away.
            string current = Peekstring();
            if (current != null && current.Equals("##nested_v2##"))
            {
                this.ReadString();
                ver = this.ReadInt();
            }
            // The counts come in the same order in which PushSerializableData wrote them. If the
            // ints are exhausted, every count reads as 0 and the result is empty.
            int intCount = this.ReadInt();
            int longCount = this.ReadInt();
            int strCount = this.ReadInt();
            int goCount = this.ReadInt();
            int boolCount = this.ReadInt();
            int floatCount = this.ReadInt();
            int doubleCount = this.ReadInt();
            SerializableData data = new SerializableData(ver);
            for (int i = 0; i < intCount; i++)
            {
                data.PushInt(this.ReadInt());
            }
            for (int i = 0; i < longCount; i++)
            {
                data.PushLong(this.ReadLong());
            }
            for (int i = 0; i < strCount; i++)
            {
                data.PushString(this.ReadString());
            }
            for (int i = 0; i < goCount; i++)
            {
                data.PushGameObject(this.ReadGameObject());
            }
            for (int i = 0; i < boolCount; i++)
            {
                data.PushBool(this.ReadBool());
            }
            for (int i = 0; i < floatCount; i++)
            {
                data.PushFloat(this.ReadFloat());
            }
            for (int i = 0; i < doubleCount; i++)
            {
                data.PushDouble(this.ReadDouble());
            }
            // Leaves the rebuilt instance ready to be read from its first value.
            data.ResetReader();
            return data;
        }
        #endregion

        public void PushInt(int _val)
        {
            this.Integers.Add(_val);
        }

        /// <summary>
        /// Returns the next int and advances the cursor. If the list is null or exhausted, it
        /// returns 0 and the cursor stays put.
        /// </summary>
        public int ReadInt()
        {
            int rval = 0;
            if (this.Integers != null && integerIdx < this.Integers.Count)
            {
                rval = this.Integers[integerIdx];
                this.integerIdx += 1;
            }
            return rval;
        }

        public void PushLong(long _val)
        {
            this.Longs.Add(_val);
        }

        public long ReadLong()
        {
            long rval = 0L;
            if (this.Longs != null && this.longIdx < this.Longs.Count)
            {
                rval = this.Longs[this.longIdx];
                this.longIdx += 1;
            }
            return rval;
        }

        public void PushString(string _val)
        {
            this.Strings.Add(_val);
        }

        /// <summary>
        /// Returns null when the list is null or exhausted, which cannot be told apart from a
        /// stored null.
        /// </summary>
        public string ReadString()
        {
            string rval = null;
            if (this.Strings != null && this.stringIdx < this.Strings.Count)
            {
                rval = this.Strings[this.stringIdx];
                this.stringIdx += 1;
            }
            return rval;
        }
        /// <summary>
        /// Works like ReadString but leaves the cursor where it is. ReadSerializableData uses it to
        /// test for the marker.
        /// </summary>
        public string Peekstring()
        {
            string rval = null;
            if (this.Strings != null && this.stringIdx < this.Strings.Count)
            {
                rval = this.Strings[this.stringIdx];
            }
            return rval;
        }

        public void PushGameObject(UnityEngine.Object _val)
        {
            this.GameObjects.Add(_val);
        }

        /// <summary>
        /// Returns null when the list is exhausted.
        /// </summary>
        public Object ReadGameObject()
        {
            Object rval = null;
            if (this.GameObjects != null && gameObjectIdx < this.GameObjects.Count)
            {
                rval = this.GameObjects[gameObjectIdx];
                this.gameObjectIdx += 1;
            }
            return rval;
        }

        public void PushBool(bool _val)
        {
            this.Bools.Add(_val);
        }

        /// <summary>
        /// Returns false when the list is exhausted.
        /// </summary>
        public bool ReadBool()
        {
            bool rval = false;
            if (this.Bools != null && this.boolIdx < this.Bools.Count)
            {
                rval = this.Bools[this.boolIdx];
                this.boolIdx += 1;
            }
            return rval;
        }

        public void PushDouble(double _val)
        {
            this.Doubles.Add(_val);
        }

        /// <summary>
        /// Returns 0 when the list is exhausted.
        /// </summary>
        public double ReadDouble()
        {
            double rval = 0f;
            if (this.Doubles != null && this.doubleIdx < this.Doubles.Count)
            {
                rval = this.Doubles[this.doubleIdx];
                this.doubleIdx += 1;
            }
            return rval;
        }

        public void PushFloat(float _val)
        {
            this.Floats.Add(_val);
        }

        /// <summary>
        /// Returns 0 when the list is exhausted.
        /// </summary>
        public float ReadFloat()
        {
            float rval = 0f;
            if (this.Floats != null && this.floatIdx < this.Floats.Count)
            {
                rval = this.Floats[this.floatIdx];
                this.floatIdx += 1;
            }
            return rval;
        }

        /// <summary>
        /// Pushes the components as three floats in the order x, y, z.
        /// </summary>
        public void PushVector(Vector3 _vec)
        {
            this.PushFloat(_vec.x);
            this.PushFloat(_vec.y);
            this.PushFloat(_vec.z);
        }

        public Vector3 ReadVector()
        {
            // C# evaluates arguments left to right, so the three reads fill x, y and z in push
            // order.
            return new Vector3(this.ReadFloat(), this.ReadFloat(), this.ReadFloat());
        }

        /// <summary>
        /// The count goes to Integers and the components go to Floats. For example, two vectors add
        /// one int (2) and six floats.
        /// </summary>
        public void PushVectorList(List<Vector3> _list)
        {
            this.PushInt(_list.Count);
            for(int i=0; i<_list.Count; i++)
            {
                this.PushVector(_list[i]);
            }
        }

        public List<Vector3> ReadVectorList()
        {
            // A count of zero or below, including the 0 returned when the ints are exhausted,
            // gives an empty list.
            int amount = this.ReadInt();
            List<Vector3> rval = new List<Vector3>();
            for (int i = 0; i < amount; i++)
            {
                Vector3 vec = this.ReadVector();
                rval.Add(vec);
            }
            return rval;
        }

    }
}
