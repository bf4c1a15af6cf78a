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
                if (idCode.Length == 18)
                {
                    Regex fan1 = new Regex(@"^((1[1-5])|(2[1-3])|(3[1-7])|(4[1-6])|(5[0-4])|(6[1-5])|71|(8[12])|91)\d{4}((((19)|(20))\d{2}(0[13-9]|1[012])(0[1-9]|[12]\d|30))|(((19)|(20))\d{2}(0[13578]|1[02])31)|(((19)|(20))\d{2}02(0[1-9]|1\d|2[0-8]))|(((19)|(20))([13579][26]|[2468][048]|0[048])0229))\d{3}(\d|X|x)?$");
                    if (fan1.IsMatch(idCode))//验证身份证格式及省份正确性
                    {
                        DateTime time1 = new DateTime(int.Parse(idCode.Substring(6, 4)), int.Parse(idCode.Substring(10, 2)), int.Parse(idCode.Substring(12, 2)));//验证生日正确性
                        DateTime time2 = DateTime.Today;
                        if (time1 <= time2)
                        {
                            //身份证前17位的加权因子
                            int[] intArray = new int[] { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
                            //身份证前17位的字符数组
                            char[] tmp = idCode.Remove(17, 1).ToCharArray();
                            int id = 0;
                            for (int i = 0; i < 17; i++)
                            {
                                id += int.Parse(tmp[i].ToString()) * intArray[i];
                            }
                            int i1 = id % 11;
                            i1 = (12 - i1) % 11;
                            var LastChar = (i1 == 10 ? "X" : i1.ToString());
                            return idCode.Substring(17, 1).ToUpper() == LastChar ? true : false;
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
