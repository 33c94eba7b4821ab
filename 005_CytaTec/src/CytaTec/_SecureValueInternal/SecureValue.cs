/*
 * Stores numbers in memory in a masked form. The raw bytes of a SecureValue change every time it
 * is written, and reading it unmasks the value again. Each SecureValue holds an int seed followed
 * by 16 bytes that are viewed at the same time as four ints, four floats, two doubles or two
 * longs. Every setter first steps the seed with a shift-xor, then writes the value into every slot
 * of its view. It then XORs the seed into the int words of one slot, chosen from the seed. The
 * getter of the same type uses that seed to pick the same slot and undo the XOR. StatBuffer keeps
 * a fixed array of these values as doubles, indexed by StatType.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace CytaTec._SecureValueInternal
{
	// NOTE: Value buffer jobs
	public struct DoubleBuffer2 {
		public double value1, value2;
		/// <summary>
		/// Index 1 or −1 reaches value2; any other index, including large seed-derived ones,
		/// reaches value1.
		/// </summary>
		public double this[int index] { 
			get { 
				switch (index) { 
					case 1: case -1: return value2; default: return value1; 
				} 
			} 
			set {
				switch (index) { 
					case 1: case -1: value2 = value; break; default: value1 = value; break;
				} 
			}
		}
	}
	
	public struct LongValue2 {
		public long value1, value2;
		public long this[int index] { 
			get { 
				switch (index) { 
					case 1: case -1: return value2; default: return value1; 
				} 
			} 
			set {
				switch (index) { 
					case 1: case -1: value2 = value; break; default: value1 = value; break;
				} 
			}
		}
	}
	
	public struct IntBuffer4 {
		public int value1, value2, value3, value4;
		/// <summary>
		/// Index ±1, ±2 or ±3 reaches value2, value3 or value4; any other index reaches value1.
		/// </summary>
		public int this[int index] { 
			get { 
				switch (index) { 
					case 1: case -1: return value2; 
					case 2: case -2: return value3; 
					case 3: case -3: return value4; 
				} return value1; 
			} 
			set {
				switch (index) { 
					case 1: case -1: value2 = value; break; 
					case 2: case -2: value3 = value; break; 
					case 3: case -3: value4 = value; break; 
					default: value1 = value; break;
				} 
			}
		}
	}

	public struct FloatBuffer4 {
		public float value1, value2, value3, value4;
		public float this[int index] { 
			get { 
				switch (index) { 
					case 1: case -1: return value2; 
					case 2: case -2: return value3; 
					case 3: case -3: return value4; 
				} return value1;
			} 
			set {
				switch (index) { 
					case 1: case -1: value2 = value; break; 
					case 2: case -2: value3 = value; break; 
					case 3: case -3: value4 = value; break; 
					default: value1 = value; break;
				} 
			}
		}
	}

	/// <summary>
	/// Creates one shared System.Random on first use; Next returns a non-negative int.
	/// </summary>
	public static class RandomGenerator {
		static System.Random _random;
		public static int value {
			get {
				if (_random == null) {
					_random = new System.Random();
				}
				return _random.Next();
			}
		}
	}
}

namespace CytaTec
{
    // NOTE: Total 20bytes per secure value
    [StructLayout(LayoutKind.Explicit, Pack = 4, Size = 20)]
    public struct SecureValue
    {
        /// <summary>
        /// The seed is the mask and the slot selector for whichever buffer view was written last,
        /// so reading a value as a different type than it was written does not give back a
        /// meaningful value.
        /// </summary>
        [FieldOffset(0)] int _seed;
        [FieldOffset(4)] _SecureValueInternal.IntBuffer4 _intBuffer;
        [FieldOffset(4)] _SecureValueInternal.FloatBuffer4 _floatBuffer;
        [FieldOffset(4)] _SecureValueInternal.DoubleBuffer2 _doubleBuffer;
        [FieldOffset(4)] _SecureValueInternal.LongValue2 _longBuffer;
        
        /// <summary>
        /// Every field is assigned before a property is used, because the struct's constructor must
        /// assign all fields before calling a member. The setter then masks the value with a fresh
        /// random seed.
        /// </summary>
        public SecureValue(int newValue) { _seed = _SecureValueInternal.RandomGenerator.value; _intBuffer = default(_SecureValueInternal.IntBuffer4); _floatBuffer = default(_SecureValueInternal.FloatBuffer4); _doubleBuffer = default(_SecureValueInternal.DoubleBuffer2); _longBuffer = default(_SecureValueInternal.LongValue2); intValue = newValue; }
        public SecureValue(float newValue) { _seed = _SecureValueInternal.RandomGenerator.value; _intBuffer = default(_SecureValueInternal.IntBuffer4); _floatBuffer = default(_SecureValueInternal.FloatBuffer4); _doubleBuffer = default(_SecureValueInternal.DoubleBuffer2); _longBuffer = default(_SecureValueInternal.LongValue2); floatValue = newValue; }
        public SecureValue(double newValue) { _seed = _SecureValueInternal.RandomGenerator.value; _intBuffer = default(_SecureValueInternal.IntBuffer4); _floatBuffer = default(_SecureValueInternal.FloatBuffer4); _doubleBuffer = default(_SecureValueInternal.DoubleBuffer2); _longBuffer = default(_SecureValueInternal.LongValue2); doubleValue = newValue; }
        public SecureValue(long newValue) { _seed = _SecureValueInternal.RandomGenerator.value; _intBuffer = default(_SecureValueInternal.IntBuffer4); _floatBuffer = default(_SecureValueInternal.FloatBuffer4); _doubleBuffer = default(_SecureValueInternal.DoubleBuffer2); _longBuffer = default(_SecureValueInternal.LongValue2); longValue = newValue; }

        public int intValue
        {
            // Reads the masked slot and XORs the seed back out. The plain copies in the other
            // slots are never read.
            get { return _intBuffer[_seed ^ 0x3] ^ _seed; }
            set 
            {
                _seed ^= _seed << 13;
                _seed ^= _seed >> 17;
                int v;
                _intBuffer.value4 = _intBuffer.value3 = _intBuffer.value2 = _intBuffer.value1 = v = value;
                // The seed is stepped before the slot is chosen, so each write can mask a
                // different slot with a different key.
                _intBuffer[_seed ^ 0x3] ^= _seed;
            }
        }

        public float floatValue
        {
            get 
            {
                // The float shares bits with an int word, so that word is unmasked, the float is
                // read, and then the word is masked again. The stored bytes end up as they were
                // before the read.
                _intBuffer[_seed ^ 0x3] ^= _seed;
                float retValue = _floatBuffer[_seed ^ 0x3];
                _intBuffer[_seed ^ 0x3] ^= _seed;
                return retValue;
            }
            set 
            {
                _seed ^= _seed << 11;
                _seed ^= _seed >> 6;
                float v;
                _floatBuffer.value4 = _floatBuffer.value3 = _floatBuffer.value2 = _floatBuffer.value1 = v = value;
                _intBuffer[_seed ^ 0x3] ^= _seed;
            }
        }

        public double doubleValue
        {
            get 
            {
				// Bit 5 of the seed chooses which double to use. For example, with seed & 0x3F =
				// 0x25 = 37, 37 >> 5 = 1, which selects value2. That double covers int words 2 and
				// 3, so m = 2.
				int i = ((_seed & 0x3F) >> 5);
				int m = i << 1;
                _intBuffer[m] ^= _seed;
                _intBuffer[m + 1] ^= _seed;
                // Both int words of the chosen double must be unmasked before reading it, because
                // XOR with the seed changes bits in both halves.
                double retValue = _doubleBuffer[i];
                _intBuffer[m] ^= _seed;
                _intBuffer[m + 1] ^= _seed;
                return retValue;
            }
            set 
            {
                _seed ^= _seed << 12;
                _seed ^= _seed >> 8;
				double d;
				int i;
				_doubleBuffer.value2 = _doubleBuffer.value1 = d = value;
				// The slot is chosen the same way as in the getter, from bit 5 of the newly
				// stepped seed. Both doubles hold the value, and only the chosen one is masked.
				i = ((_seed & 0x3F) >> 5) << 1;
				_intBuffer[i] ^= _seed;
                _intBuffer[i + 1] ^= _seed;
            }
        }

        public long longValue
        {
            get 
            {
                // 0x4C keeps bits 2, 3 and 6, but shifting right by 6 leaves only bit 6, so i is 0
                // or 1. Each long covers int words 2i and 2i+1.
                int i = (_seed & 0x4C) >> 6;
                int m = i << 1;
                _intBuffer[m] ^= _seed;
                _intBuffer[m + 1] ^= _seed;
                long retValue = _longBuffer[i];
                _intBuffer[m] ^= _seed;
                _intBuffer[m + 1] ^= _seed;
                return retValue;
            }
            set 
            {
                _seed ^= _seed << 11;
                _seed ^= _seed >> 10;
                long d;
                int m, i;
                _longBuffer.value2 = _longBuffer.value1 = d = value;
                i = (_seed & 0x4C) >> 6;
                m = i << 1;
                _intBuffer[m] ^= _seed;
                _intBuffer[m + 1] ^= _seed;
            }
        }
    }

	public class StatBuffer {

		/// <summary>
		/// There is one slot per StatType value, so the StatType cast to int must stay below 55.
		/// </summary>
		SecureValue[] _buffer = new SecureValue[55];

		/// <summary>
		/// Every slot starts as a masked double 0.0; all of the stat getters and setters read and
		/// write through doubleValue.
		/// </summary>
		public StatBuffer() { for (int i = 0, iCnt = _buffer.Length; i < iCnt; ++i) { _buffer[i] = new SecureValue(0.0); } }
		public StatBuffer(StatBuffer other) : this() { CopyFrom(other); }

		public double strength
		{
			get { return this[StatType.Strength]; }
			set { this[StatType.Strength] = value; }
		}

		public double dexterity
		{
			get { return this[StatType.Dexterity]; }
			set { this[StatType.Dexterity] = value; }
		}

		public double intelligence
		{
			get { return this[StatType.Intelligence]; }
			set { this[StatType.Intelligence] = value; }
		}

		public int level
		{
			// The value is rounded by adding 0.5 and truncating, so a stored 2.9999 reads back as
			// level 3.
			get { return (int)(this[StatType.Level] + 0.5); }
			set { this[StatType.Level] = value; }
		}

		public int grade
		{
			get { return (int)(this[StatType.Grade] + 0.5); }
			set { this[StatType.Grade] = value; }
		}

		public double this[StatType statusType]
		{
			get { return _buffer[(int)statusType].doubleValue; }
			set { _buffer[(int)statusType].doubleValue = value; }
		}

		/// <summary>
		/// Copies all 55 slots, including slots 0 to 2, which the arithmetic methods below skip.
		/// Each copy is written again through the setter, so this buffer gets new seeds instead of
		/// the other buffer's masks.
		/// </summary>
		public void CopyFrom(StatBuffer other)
		{
			if (other == null) {
				throw new NullReferenceException("parameter is null.");
			}

			for (int i = 0, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue = other._buffer[i].doubleValue;
			}
		}

		public void Append(StatBuffer other)
		{
			if (other == null) {
				throw new NullReferenceException("parameter is null.");
			}

			// Starts at slot 3: the arithmetic methods leave slots 0 to 2 unchanged, so those
			// stats are not summed or scaled with the rest.
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue += other._buffer[i].doubleValue;
			}
		}

		public void Subtract(StatBuffer other)
		{
			if (other == null) {
				throw new NullReferenceException("parameter is null.");
			}
			
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue -= other._buffer[i].doubleValue;
			}
		}

		public void Multiply(float factor)
		{
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue *= factor;
			}
		}

		public void Multiply(double factor)
		{
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue *= factor;
			}
		}

		public void Multiply(StatBuffer other)
		{
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue *= other._buffer[i].doubleValue;
			}
		}

		public void Divide(float factor)
		{
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				// A factor of 0 gives infinity or NaN in each slot, as the arithmetic is on
				// doubles.
				_buffer[i].doubleValue /= factor;
			}
		}

		public void Divide(double factor)
		{
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue /= factor;
			}
		}

		public void Divide(StatBuffer other)
		{
			for (int i = 3, iCnt = _buffer.Length; i < iCnt; ++i) {
				// Divides slot by slot; a slot that is 0 in the other buffer gives infinity or NaN
				// here.
				_buffer[i].doubleValue /= other._buffer[i].doubleValue;
			}
		}

		public StatBuffer Clone()
		{
			return new StatBuffer(this);
		}

		public void Clear()
		{
			// Resets every slot, including slots 0 to 2.
			for (int i = 0, iCnt = _buffer.Length; i < iCnt; ++i) {
				_buffer[i].doubleValue = 0.0;
			}
		}
	}
}
