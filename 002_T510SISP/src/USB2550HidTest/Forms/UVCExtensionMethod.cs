/*
 * Finds attached UVC cameras whose display name holds 0553 or A553 at characters 33 to 36, then
 * reads and writes their extension units. Init fills a shared list of display names, and every
 * other public method walks that list, so Init must run first or they act on no camera. Reads go
 * through GetExtensionUnit, which turns the returned bytes into space-separated hex text. The two
 * writers split that text, replace leading tokens, parse the tokens back into bytes and send them
 * with SetExtensionUnit, pausing 500 ms per camera. Every public method swallows exceptions and
 * reports failure only as false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UVCDeviceControl;

namespace USB2550HidTest.Forms
{
    /// <summary>
    /// Wraps one CUVCDeviceControl instance and the camera names chosen by Init.
    /// </summary>
    public class UVCExtensionMethod
    {
        /// <summary>
        /// Created with the object and used for the device count, the display names and every
        /// extension-unit read and write.
        /// </summary>
        CUVCDeviceControl UVCDeviceControl = new CUVCDeviceControl();
        /// <summary>
        /// Filled only by Init, and only ever appended to. Each entry is the full display name,
        /// which is also passed back as the device id in every extension-unit call.
        /// </summary>
        List<string> strDeviceList = new List<string>();

        /// <summary>
        /// Returns true once the scan finishes, even when no camera matched. Call bIsAnyDeviceExist
        /// to learn whether any camera was found. Because the list is never cleared, calling Init
        /// twice adds every match again.
        /// </summary>
        public bool Init()
        {
            try
            {
                int nDevCount = 0;
                // nDevCount starts at 0, so if the call leaves it unchanged the loop does not run
                // and the list stays empty.
                UVCDeviceControl.GetDeviceCount(ref nDevCount);
                for (int i = 0; i < nDevCount; i++)
                {
                    StringBuilder sbNameBuilder = new StringBuilder(1024);
                    if (UVCDeviceControl.GetDeviceDisplayName(i, sbNameBuilder) == true)
                    {
                        // The comparison ignores case because the four characters are upper-cased
                        // first. A name shorter than 37 characters makes Substring throw. The
                        // catch then returns false and scans no further cameras, but names already
                        // added stay in the list.
                        String strPid = sbNameBuilder.ToString().Substring(33, 4).ToUpper();
                        if (strPid == "0553" || strPid == "A553")
                            strDeviceList.Add(sbNameBuilder.ToString());
                    }
                }
                return true;
            }
            catch (System.Exception) { }
            return false;
        }

        public bool bIsAnyDeviceExist()
        {
            try
            {
                // Only reports whether Init found a match. Nothing here checks that the camera is
                // still connected.
                if (strDeviceList.Count > 0)
                    return true;
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>
        /// For each listed camera, reads the VALMENO_XU_LED_SET unit and writes it back twice. The
        /// first write sets byte 0 to 0x01 and byte 1 to 0x02. After 500 ms the second write sends
        /// the same bytes with byte 1 set to 0, followed by another 500 ms wait.
        /// </summary>
        public void SetLedControll2Nuc100()
        {
            try
            {
                foreach (String strDeviceId in strDeviceList)
                {            
                    if (strDeviceId == null || strDeviceId.Length <= 0)
                        continue;
                    {
                        String strExtension = GetExtensionUnit(strDeviceId, (int)ValmenoXuId.VALMENO_XU_LED_SET);
                        String[] TmpExtension = strExtension.Split(' ');
                        // A read of fewer than two bytes, including an empty read that splits into
                        // one empty token, skips that camera, because bytes 0 and 1 must exist to
                        // be replaced.
                        if (TmpExtension.Length < 2)
                            continue;
                        TmpExtension[0] = "1";
                        TmpExtension[1] = "2";
                        byte[] ExtenBuf = new byte[1024];
                        int dwLength = 0;
                        foreach (String TmpStr in TmpExtension)
                        {
                            if (TmpStr.Length <= 0 || TmpStr == null)
                                continue;
                            // Tokens are parsed back as hex, matching the "X" formatting in
                            // GetExtensionUnit. For example, "A0" becomes 160. The remaining
                            // tokens keep the values just read.
                            int tmpValue = Convert.ToInt32(TmpStr, 16);
                            ExtenBuf[dwLength] = Convert.ToByte(tmpValue);
                            // dwLength ends as the number of non-empty tokens, so the write is as
                            // long as the read.
                            dwLength = dwLength + 1;
                        }
                        StringBuilder sbDevId = new StringBuilder(strDeviceId.Length);
                        sbDevId.Append(strDeviceId);
                        UVCDeviceControl.SetExtensionUnit(sbDevId, (int)ValmenoXuId.VALMENO_XU_LED_SET, ExtenBuf, dwLength);
                        Thread.Sleep(500);
                        // Only byte 1 changes between the two writes. dwLength and all other bytes
                        // stay as sent the first time.
                        ExtenBuf[1] = 0;
                        UVCDeviceControl.SetExtensionUnit(sbDevId, (int)ValmenoXuId.VALMENO_XU_LED_SET, ExtenBuf, dwLength);
                        Thread.Sleep(500);
                    }
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// The index picks which bytes of the VALMENO_XU_VALMENO_INFOMATION unit become the result.
        /// Index 1 reads bytes 14 to 17, index 2 reads bytes 26 and 27, and index 3 reads bytes 18
        /// to 21. Any other index returns an empty string. With several cameras, their digits are
        /// joined with no separator.
        /// </summary>
        public String GetUpdateVersion(int index)
        {
            String strVersion = "";
            try
            {
                switch (index)
                {
                    case 1:
                        foreach (String CurrentDevice in strDeviceList)
                        {
                            if (CurrentDevice == null || CurrentDevice.Length <= 0)
                                continue;
                            String strExtension = GetExtensionUnit(CurrentDevice, (int)ValmenoXuId.VALMENO_XU_VALMENO_INFOMATION);
                            String[] TmpExtension = strExtension.Split(' ');
                            // A reply shorter than 26 bytes is skipped, so that camera adds
                            // nothing to the result.
                            if (TmpExtension.Length < 26)
                                continue;
                            // Each byte is turned from hex into decimal digits, padded to two
                            // characters when below 10. For example, the tokens "1 A 0 C" give 01,
                            // 10, 00 and 12, so the result is "01100012". A byte of 100 or more
                            // adds three digits.
                            int tmpValue = Convert.ToInt32(TmpExtension[14], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            tmpValue = Convert.ToInt32(TmpExtension[15], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            tmpValue = Convert.ToInt32(TmpExtension[16], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            tmpValue = Convert.ToInt32(TmpExtension[17], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            DebugView("strVersion" + strVersion);
                            Thread.Sleep(500);
                        }
                        break;
                    case 2:
                        foreach (String CurrentDevice in strDeviceList)
                        {
                            if (CurrentDevice == null || CurrentDevice.Length <= 0)
                                continue;
                            String strExtension = GetExtensionUnit(CurrentDevice, (int)ValmenoXuId.VALMENO_XU_VALMENO_INFOMATION);
                            String[] TmpExtension = strExtension.Split(' ');
                            if (TmpExtension.Length < 26)
                                continue;
                            int tmpValue = Convert.ToInt32(TmpExtension[26], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            tmpValue = Convert.ToInt32(TmpExtension[27], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            DebugView("strVersion" + strVersion);
                            Thread.Sleep(500);
                        }
                        break;
                    case 3:
                        foreach (String CurrentDevice in strDeviceList)
                        {
                            if (CurrentDevice == null || CurrentDevice.Length <= 0)
                                continue;
                            String strExtension = GetExtensionUnit(CurrentDevice, (int)ValmenoXuId.VALMENO_XU_VALMENO_INFOMATION);
                            String[] TmpExtension = strExtension.Split(' ');
                            if (TmpExtension.Length < 26)
                                continue;
                            int tmpValue = Convert.ToInt32(TmpExtension[18], 16); 
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            tmpValue = Convert.ToInt32(TmpExtension[19], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            tmpValue = Convert.ToInt32(TmpExtension[20], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            tmpValue = Convert.ToInt32(TmpExtension[21], 16);
                            if (tmpValue < 10)
                                strVersion += "0" + tmpValue;
                            else
                                strVersion += tmpValue;
                            DebugView("strVersion" + strVersion);
                            Thread.Sleep(500);
                        }
                        break;
                }
            }
            catch (System.Exception) { strVersion = ""; }
            return strVersion;
        }

        /// <summary>
        /// Reads each camera's VALMENO_XU_LED_SET unit and writes it back once with byte 0 replaced
        /// by 0x80. This differs from SetLedControll2Nuc100, which sends two writes.
        /// </summary>
        public void SetIt6350IspMode()
        {
            try
            {              
                foreach (String strDeviceId in strDeviceList)
                {
                    if (strDeviceId == null || strDeviceId.Length <= 0)
                        continue;
                    {
                        String strExtension = GetExtensionUnit(strDeviceId, (int)ValmenoXuId.VALMENO_XU_LED_SET);
                        String[] TmpExtension = strExtension.Split(' ');
                        // An empty read leaves one empty token, so the read itself is checked and
                        // that camera is skipped.
                        if (strExtension.Length <= 0)
                            continue;
                        // "80" is parsed as hex in the loop below, so byte 0 is sent as 128. Every
                        // other byte keeps the value just read.
                        TmpExtension[0] = "80";           
                        byte[] ExtenBuf = new byte[1024];
                        int dwLength = 0;
                        foreach (String TmpStr in TmpExtension)
                        {
                            if (TmpStr.Length <= 0 || TmpStr == null)
                                continue;
                            int tmpValue = Convert.ToInt32(TmpStr, 16);
                            ExtenBuf[dwLength] = Convert.ToByte(tmpValue);
                            dwLength = dwLength + 1;
                        }
                        StringBuilder sbDevId = new StringBuilder(strDeviceId.Length);
                        sbDevId.Append(strDeviceId);
                        UVCDeviceControl.SetExtensionUnit(sbDevId, (int)ValmenoXuId.VALMENO_XU_LED_SET, ExtenBuf, dwLength);
                        Thread.Sleep(500);                    
                    }
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// The conditional attributes remove each call, and the evaluation of its arguments, unless
        /// DEBUG or TRACE is defined. Even when calls remain, the empty body produces no output.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("TRACE")]
        void DebugView(string strDebug, params object[] args)
        {}

        /// <summary>
        /// Returns the bytes read from one unit as uppercase hex tokens separated by single spaces,
        /// with no leading zero on each token. For example, bytes 0x05 and 0xA0 become "5 A0". It
        /// returns an empty string for an empty device name, for a read of zero bytes, or when the
        /// read throws.
        /// </summary>
        private String GetExtensionUnit(String CurrentDevice, int nExtensionID)
        {
            try
            {
                String strExtension = "";
                if(CurrentDevice == null || CurrentDevice.Length <= 0)
                    return "";
                {
                    StringBuilder sbDevId = new StringBuilder(CurrentDevice.Length);
                    sbDevId.Append(CurrentDevice);
                    byte[] ExtensionBuf = new byte[1024];
                    // Starts at 0, so if the call sets no length, nothing is formatted and the
                    // result is empty. The read fills a 1024-byte buffer, and only the first
                    // ExtensionLen bytes are used.
                    int ExtensionLen = 0;
                    UVCDeviceControl.GetExtensionUnit(sbDevId, nExtensionID, ExtensionBuf, ref ExtensionLen);
                    for (int i = 0; i < ExtensionLen; i++)
                    {
                        String itemext = ExtensionBuf[i].ToString("X");
                        // Separates the first token from the rest. Since strExtension only holds
                        // hex tokens, it stays blank only until the first byte is added.
                        if (!String.IsNullOrWhiteSpace(strExtension))
                        {
                            strExtension = string.Format("{0} {1}", strExtension, itemext); 
                        }
                        else
                        {
                            strExtension = itemext;
                        }
                    }
                    DebugView("strExtension" + strExtension);
                    return strExtension;
                }
            }
            catch (System.Exception) { }
            return "";
        }
    }
}
