/*
 * Decrypt subtracts 3 from each character code modulo 256, so 'D' (68) becomes 'A' (65) and code 1
 * wraps to 254.
 */
namespace PC_Optimisation_Interface.Script_Execution
{
    public class EncryptionHelper
    {
        public static string Decrypt(string encryptedData)
        {
            char[] decryptedData = encryptedData.ToCharArray();
            for (int i = 0; i < decryptedData.Length; i++)
            {
                decryptedData[i] = (char)((decryptedData[i] - 3 + 256) % 256);
            }
            return new string(decryptedData);
        }
    }
}
