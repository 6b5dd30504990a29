using System.Linq;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library
{
    public static class ByteUtilities
    {
        /// <summary>
        /// Two nulls are equal; a null and an array are not.
        /// </summary>
        public static bool ArraysAreEqual(byte[] a, byte[] b)
        {
            if (a == null || b == null) return a == b;
            return a.SequenceEqual(b);
        }
    }
}
