/*
 * Declares one hashing contract that maps a byte buffer to hash bytes.
 */
namespace TORVATRA.Cryptography
{
    public interface IHash
    {
        byte[] ComputeHash(byte[] buffer);
    }
}
