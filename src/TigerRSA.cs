using System;

namespace Tiger.Common
{
    /// <summary>
    /// Set all three fields before Encode or Decode. A zero Modulus throws DivideByZeroException
    /// once key is 2 or more.
    /// </summary>
    public class TigerRSA
    {
        public int PrivateKey;
        public int PublicKey;
        public int Modulus;
        /// <summary>
        /// Chuyen thong diep tu dang chuoi sang ma hoa de chuan bi cho ham Crypt
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string Encode(string message)
        {
            int i;
            int msgLen = message.Length;
            // Empty input returns an empty string without touching the keys.
            if (msgLen == 0) return "";

            byte c;
            int encChar;
            // chuyen doi sang mang bytes
            byte[] bc = System.Text.Encoding.UTF8.GetBytes(message);
            string code = "";
            // ma hoa encode
            for (i = 0; i < bc.Length; i++)
            {
                c = bc[i];
                // Each UTF-8 byte is encrypted on its own, so "é", which is two bytes, yields
                // eight hex characters.
                encChar = Crypt(c, PublicKey);
                code = code + NumberToHex(encChar, 4);
            }
            return code;
        }

        /// <summary> 
        /// Thuc hien ma hoa du lieu, dang so nguyen.
        /// </summary> 
        /// <param name="pLngMessage"> Du lieu nguyen. </param> 
        /// <param name="pLngKey"> Key to encrypt data. </param> 
        public int Crypt(int pLngMessage, int pLngKey)
        {
            // Computes message^key mod Modulus. Example: 2, key 5, Modulus 33 gives 2, 8, 32. long
            // products keep values below Modulus from overflowing.
            int Row, rtn, i;

            // ma hoa pLngMessage voi key = pLngKey
            if ((pLngKey) % 2 == 0)
            {
                rtn = 1;
                for (i = 1; i <= pLngKey / 2; i++)
                {
                    Row = (int)((long)pLngMessage * pLngMessage % Modulus); // Temp row
                    rtn = (int)((long)Row * rtn % Modulus);
                }
            }
            else
            {
                // chu y pLngKey bat dau lap bang 1
                rtn = pLngMessage;
                for (i = 1; i <= pLngKey / 2; i++)
                {
                    Row = (int)((long)pLngMessage * pLngMessage % Modulus);
                    rtn = (int)((long)Row * rtn % Modulus);
                }
            }
            return rtn;
        }

        /// <summary> 
        /// Decode string. 
        /// </summary> 
        /// <param name="message"> Da ma hoa chuoi cua message. </param> 
        public string Decode(string message)
        {
            byte k;
            int i, len, lNum;
            len = message.Length;
            // Each group of four hex digits gives one byte. A length not divisible by 4 makes
            // Substring throw on the last group.
            byte[] rtn = new byte[len / 4];
            for (i = 1; i <= len; i = i + 4)
            {
                lNum = HexToNumber(message.Substring(i - 1, 4));
                // Convert.ToByte throws OverflowException if the decrypted value is outside 0 to
                // 255.
                k = Convert.ToByte(Crypt(lNum, PrivateKey));
                rtn[(i - 1) / 4] = k;
            }

            return System.Text.Encoding.UTF8.GetString(rtn);
        } 


        /// <summary> 
        /// Chuyen du lieu sang dang thap luc phan (hexa). 
        /// </summary> 
        /// <param name="pLngNumber"> so nguyen bat ki. </param> 
        /// <param name="pLngLength"> Hex code back length. Length > 1. </param> 
        public string NumberToHex(int pLngNumber, int pLngLength)
        {
            // Pads to four hex digits. Values above FFFF come out longer.
            return pLngNumber.ToString("X").PadLeft(4, '0');
        }

        /// <summary> 
        /// Chuyen hexacode sang so nguyen. 
        /// </summary> 
        /// <param name="pStrHex"> Hexa code. Length > 1. </param> 
        private int HexToNumber(string pStrHex)
        {
            // No 0x prefix is accepted. Invalid hex throws FormatException.
            return int.Parse(pStrHex, System.Globalization.NumberStyles.HexNumber);
        }
    }
}
