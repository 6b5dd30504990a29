using System.Security.Cryptography;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Hash.Algorithms
{
    /// <summary>
    /// SHA-512 of a byte array, given as upper-case hex text.
    /// </summary>
    public class Sha2_512
    {
        public string HashSummary { get; private set; }

        public void ComputeByteArray(byte[] data)
        {
            using (var sha = SHA512.Create())
            {
                HashSummary = Hex.ByteArrayToHexString(sha.ComputeHash(data ?? new byte[0]));
            }
        }
    }
}
