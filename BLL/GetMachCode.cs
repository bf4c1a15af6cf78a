/*
 * Produces a 12-character code that identifies the host machine, and provides DES encryption and
 * decryption to and from hex; the query classes combine the two to check the SoftReg registration
 * value. GetMachineCode takes the first non-empty identifier in a fixed order: disk serial, board,
 * CPU, then MAC address. It then hashes that identifier. Each WMI reader catches its own
 * exceptions and returns an empty string, which is what lets the next source be tried.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Management;
using Utility;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace BLL
{
    /// <summary>
    /// GetMachCode 的摘要说明
    /// </summary>
    public class GetMachCode
    {
        /// <summary>
        /// 获取机器代码
        /// </summary>
        /// <returns></returns>
        public static string GetMachineCode()
        {
           // Both null (no disk instance was found) and an empty string (an exception was caught)
           // count as missing and move on to the next source.
           string hard = GetHardDiskID();
           if (string.IsNullOrEmpty(hard))
           {
               hard = GetMainBoardInfo();
           } if (string.IsNullOrEmpty(hard))
           {
               hard= GetCpuID();
           }
		   if (string.IsNullOrEmpty(hard))
				{
					hard = GetMacAddress();
				}
            // The chosen identifier plus a fixed suffix is SHA1-hashed into 40 uppercase hex
            // characters. Characters 10 through 21 are kept, so the result is always 12 characters
            // long.
            string regCode = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(hard + "landenix", "SHA1").Substring(10, 12).ToUpper();
            return regCode;
        }



        /// <summary>
        /// 获取硬盘序列号
        /// </summary>
        /// <returns>返回硬盘序列号的唯一编码</returns>
        public static string GetHardDiskID()
        {
            try
            {
                string HDid = null;
                // Only the first Win32_PhysicalMedia instance is used. A null SerialNumber makes
                // ToString throw, which is caught and returns an empty string.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                foreach (ManagementObject mo in searcher.Get())
                {
                    HDid = mo["SerialNumber"].ToString().Trim();
                    break;
                }
                return HDid;
            }
            catch
            {
                return "";
            }
            finally
            {
                
            }
        }
        /// <summary>
        /// 获取网卡(MAC)地址 
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            try
            {
                //获取网卡硬件地址
                string mac = "";
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Uses the first IP-enabled adapter and drops the colons, so six
                    // colon-separated pairs become 12 hex characters. If no adapter is IP-enabled,
                    // the result stays empty.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        string[] st = mo["MacAddress"].ToString().Split(':');
                        for (int k = 0; k < st.Length; k++)
                        {
                            mac += st[k].ToString();
                        }
                        break;
                    }
                }
                moc = null;
                mc = null;
                return mac;
            }
            catch
            {
                return "";
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// 获取cpu序列号
        /// </summary>
        /// <returns></returns>
        public static string GetCpuID()
        {
            try
            {
                //获取CPU序列号
                string cpuInfo = "";
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Each processor overwrites cpuInfo, so on a machine with several processors
                    // the last one's ProcessorId is returned.
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                }
                moc = null;
                mc = null;
                return cpuInfo;
            }
            catch
            {
                return "";
            }
            finally
            {
                
            }
        }
        /// <summary>
        /// 获取主板序列号
        /// </summary>
        /// <returns></returns>
        public static string GetMainBoardInfo()
        {
            try
            {
                string mainBoard = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                foreach (ManagementObject mo in searcher.Get())
                {
                    // The manufacturer, product and serial of the first board are joined with no
                    // separator. If any of them is null, the call throws and an empty string is
                    // returned.
                    mainBoard = mo["Manufacturer"].ToString() + mo["Product"].ToString() + mo["SerialNumber"].ToString();
                    break;
                }
                searcher = null;
                return mainBoard;
            }
            catch
            {
                return "";
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string DesEncrypt(string pToEncrypt, string sKey)
        {
            // The Key and the IV are both the ASCII bytes of sKey. DES requires exactly 8 bytes,
            // and any other length throws when the key is assigned. The plaintext is encoded with
            // the system default code page.
            DESCryptoServiceProvider des = new DESCryptoServiceProvider(); //把字符串放到byte数组中     
            byte[] inputByteArray = Encoding.Default.GetBytes(pToEncrypt);  //建立加密对象的密钥和偏移量     
            des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

            des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);    //定义memory stream在管理不保留的内存中存储数据       
            MemoryStream ms = new MemoryStream();    //定义加密流     
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padding block, which makes the cipher length a multiple
            // of 8. For example, an 8-byte input pads to 16 bytes and prints as 32 uppercase hex
            // characters.
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())     
            { ret.AppendFormat("{0:X2}", b); }     
            return ret.ToString(); 
        } 
        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string DesDecrypt(string pToDecrypt, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();       //Key 密匙必须是8位      
            // Turns each pair of hex characters back into one byte; for example, "0AFF" becomes 10
            // and 255. A trailing odd character is dropped by the integer division.
            byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
            for (int x = 0; x < pToDecrypt.Length / 2; x++)
            {
                int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
                inputByteArray[x] = (byte)i;
            }
            //建立加密对象的密钥和偏移量，此值重要，不能修改     
            des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

            des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);      //定义memory stream在管理不保留的内存中存储数据       
            MemoryStream ms = new MemoryStream();      //定义解密流     
            // Round-trips DesEncrypt output only with the same sKey and the same default code
            // page, since both sides rely on them.
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write); cs.Write(inputByteArray, 0, inputByteArray.Length); cs.FlushFinalBlock();
            return System.Text.Encoding.Default.GetString(ms.ToArray());  
        }

    }
}
