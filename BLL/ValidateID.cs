/*
 * Validates an 18-character identity number in three stages. A regular expression checks the
 * region prefix and a calendar date, the birth date must not lie in the future, and the last
 * character must equal a weighted check character computed from the first 17 digits. Any failure,
 * including an exception, yields false.
 */
using System;
using System.Text.RegularExpressions;

namespace BLL
{
    /// <summary>
    /// 身份证验证
    /// </summary>
    public class ValidateID
    {
        /// <summary>
        /// 18位二代身份证验证
        /// </summary>
        /// <param name="idCode"></param>
        /// <returns></returns>
        public static bool ValidateVer2ID(string idCode)
        {
            try
            {
                // A null idCode throws here, and the catch returns false.
                if (idCode.Length == 18)
                {
                    Regex pattern = new Regex(@"^((1[1-5])|(2[1-3])|(3[1-7])|(4[1-6])|(5[0-4])|(6[1-5])|71|(8[12])|91)\d{4}((((19)|(20))\d{2}(0[13-9]|1[012])(0[1-9]|[12]\d|30))|(((19)|(20))\d{2}(0[13578]|1[02])31)|(((19)|(20))\d{2}02(0[1-9]|1\d|2[0-8]))|(((19)|(20))([13579][26]|[2468][048]|0[048])0229))\d{3}(\d|X|x)?$");
                    if (pattern.IsMatch(idCode))//验证身份证格式及省份正确性
                    {
                        // The regex accepts 19000229, but this constructor throws for 29 February
                        // 1900, and the catch returns false.
                        DateTime birthday = new DateTime(int.Parse(idCode.Substring(6, 4)), int.Parse(idCode.Substring(10, 2)), int.Parse(idCode.Substring(12, 2)));//验证生日正确性
                        if (birthday <= DateTime.Today)
                        {
                            //身份证前17位的加权因子
                            int[] weights = new int[] { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
                            //身份证前17位的字符数组
                            char[] digits = idCode.Remove(17, 1).ToCharArray();
                            int sum = 0;
                            for (int i = 0; i < 17; i++)
                            {
                                sum += int.Parse(digits[i].ToString()) * weights[i];
                            }
                            int checkDigit = sum % 11;
                            // A sum of 189 gives 189 % 11 = 2 and (12 - 2) % 11 = 10, so the
                            // expected last character is X; a remainder of 1 gives 0.
                            checkDigit = (12 - checkDigit) % 11;
                            var checkChar = (checkDigit == 10 ? "X" : checkDigit.ToString());
                            // ToUpper lets a lowercase x match the computed X.
                            return idCode.Substring(17, 1).ToUpper() == checkChar ? true : false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

    }

}
