/*
 * Declares two plain value pairs, one of two floats and one of two ints.
 */
namespace CytaTec._SecureValueInternal
{
    public struct FloatBuffer2
    {
        public float value1;

        public float value2;
    }

    public struct IntBuffer2
    {
        public int value1;

        public int value2;
    }
}
