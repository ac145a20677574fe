using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZenraTec
{
    public class Hash
    {
        public static EventLog USBLog;

        public static void GenerateMD5Hash(string inputData, out string hashedData)
        {
            USBLog = new EventLog();
            USBLog.Source = "USBPratirodh";
            try
            {
                // Create an MD5 instance
                MD5 md5Hash = MD5.Create();

                // Convert the input string to a byte array
                byte[] bytes = Encoding.UTF8.GetBytes(inputData);

                // Compute the hash value
                byte[] hash = md5Hash.ComputeHash(bytes);

                // Create a StringBuilder to store the hash as a hexadecimal string
                StringBuilder stringBuilder = new StringBuilder();

                // Convert each byte of the hash to a hexadecimal string
                for (int i = 0; i < hash.Length; i++)
                {
                    stringBuilder.Append(hash[i].ToString("x2"));
                }
                hashedData = stringBuilder.ToString();
            }catch(Exception ex)
            {
                hashedData = "ERROR_STRING";
                USBLog.WriteEntry("Hash : Exception in GenerateMD5Hash: " + ex.Message);
            }
        }

        public static void GenerateRandomNumber(int requiredRangeLow, int requiredRangeHi, out int RandomNumber)
        {
            USBLog = new EventLog();
            USBLog.Source = "USBPratirodh";
            try
            {
                Random random = new Random(Guid.NewGuid().GetHashCode());
                int nextNumber = 0;

                // temporary list with the required RANGE of numbers
                int[] numberList = new int[requiredRangeHi - requiredRangeLow + 1];
                for (int i = 0; i < numberList.Length; i++)
                {
                    numberList[i] = requiredRangeLow + i;
                }

                // Convert the array to a List<int>
                List<int> remainingNumbers = new List<int>();
                remainingNumbers.AddRange(numberList);

                if (remainingNumbers.Count > 0)
                {
                    // Randomly select a number from the remaining list
                    int randomIndex = random.Next(0, remainingNumbers.Count);
                    nextNumber = remainingNumbers[randomIndex];

                    // Remove the selected number from the list
                    remainingNumbers.RemoveAt(randomIndex);

                    RandomNumber = nextNumber;
                }
                else
                {
                    throw new InvalidOperationException("All numbers in the range have now been used. Cannot continue selecting random numbers from a list with no members.");
                }

            }catch(Exception ex)
            {
                RandomNumber = 0;
                USBLog.WriteEntry("Hash : Exception in GenerateRandomNumber: " + ex.Message);
            }
        }
    }
}
