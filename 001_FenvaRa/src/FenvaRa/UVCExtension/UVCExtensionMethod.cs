/*
 * Enumerates UVC devices through the native wrapper, then reads or rewrites their extension-unit
 * bytes. Init must run first, because it caches each device's display name and the three public
 * operations loop over that cache; before Init they do nothing. Every read goes through
 * GetExtensionUnit, which turns the returned bytes into space-separated hex text. The two write
 * methods change one token of that text and parse it back into bytes, and the version method
 * decodes four of its tokens. Nearly every failure is caught and becomes false, an empty string or
 * a silent return.
 */
namespace FenvaRa.UVCExtension
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using UVCDeviceControl;

    public class UVCExtensionMethod
    {
        /// <summary>
        /// Native wrapper created with this object; each device count, name lookup and
        /// extension-unit transfer goes through it.
        /// </summary>
        private CUVCDeviceControl UVCDeviceControl = new CUVCDeviceControl();
        /// <summary>
        /// Filled by Init and used as the device key for every extension-unit read and write.
        /// </summary>
        private List<string> strDeviceList = new List<string>();
        public bool Init()
        {
            try
            {
                // The native call's own return value is ignored, so a count query that never
                // writes nCount leaves 0 and no device is listed.
                int nCount = 0;
                UVCDeviceControl.GetDeviceCount(ref nCount);
                for (int i = 0; i < nCount; i++)
                {
                    // A fresh 1024-character buffer for each index; the name is kept only when the
                    // native call reports success.
                    System.Text.StringBuilder strName = new System.Text.StringBuilder(1024);
                    if (UVCDeviceControl.GetDeviceDisplayName( i ,strName))
                    {
                        // Names are appended, not replaced, so a second Init call lists each
                        // device again and the loops below then visit it twice.
                        strDeviceList.Add(strName.ToString());
                    }
                }

                return true;
            }
            catch (System.Exception)
            {

            }
            return false;
        }

        public bool bIsAnyDeviceExist()
        {
            try
            {
                int nCount = 0;
                // Asks the native layer again instead of using the cached list, so the answer
                // reflects the devices present right now.
                UVCDeviceControl.GetDeviceCount(ref nCount);
                DebugView("nCount:" + nCount);
                if (nCount > 0)
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Reads unit 11 of each cached device, sets its second byte to 0 and writes all the bytes
        /// back; a device returning fewer than two bytes is left alone. Example: a read of "80 5 3"
        /// is written as bytes 0x80, 0x00, 0x03 with size 3.
        /// </summary>
        public void SetLedControll2Nuc100()
        {
            try
            {
                foreach (string s in strDeviceList)
                {
                    if (s != null && s.Length > 0)
                    {
                        String strExtension = GetExtensionUnit(s, 11);
                        String[] strBytes = strExtension.Split(' ');
                        if (strBytes.Length >= 2)
                        {
                            strBytes[1] = "0";
                            byte[] ArrayByte = new Byte[1024];
                            int i = 0;
                            foreach (String s1 in strBytes)
                            {
                                // Empty tokens are skipped, so i ends as the number of parsed
                                // bytes and becomes the size passed to the write.
                                if (s1.Length > 0 && s1 != null)
                                {
                                    // Each token was produced from a byte value, so it parses to
                                    // 0..255 and fits Convert.ToByte.
                                    int v = Convert.ToInt32(s1, 16);
                                    ArrayByte[i] = Convert.ToByte(v);
                                    i++;
                                }
                            }

                            StringBuilder strName = new StringBuilder(s.Length);
                            strName.Append(s);
                            UVCDeviceControl.SetExtensionUnit(strName, 11, ArrayByte, i);
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

        public string GetUpdateVersion()
        {
            string strVersion = "";
            try
            {
                foreach (string s in strDeviceList)
                {
                    if (s != null && s.Length > 0)
                    {
                        String strExtension = GetExtensionUnit(s, 12);
                        String[] strBytes = strExtension.Split(' ');
                        if (strBytes.Length >= 28)
                        {
                            int nVendorVersion = Convert.ToInt32(strBytes[22], 16);
                            // Only values under 10 are padded, so a byte above 99 prints as three
                            // digits.
                            if (nVendorVersion < 10)
                            {
                                strVersion = strVersion + "0" + nVendorVersion;
                            }
                            else
                            {
                                strVersion = strVersion + nVendorVersion;   
                            }

                            nVendorVersion = Convert.ToInt32(strBytes[23], 16);
                            if (nVendorVersion < 10)
                            {
                                strVersion = strVersion + ".0" + nVendorVersion;
                            }
                            else
                            {
                                strVersion = strVersion + "." + nVendorVersion;
                            }

                            nVendorVersion = Convert.ToInt32(strBytes[24], 16);
                            if (nVendorVersion < 10)
                            {
                                strVersion = strVersion + ".0" + nVendorVersion;
                            }
                            else
                            {
                                strVersion = strVersion + "." + nVendorVersion ;
                            }

                            nVendorVersion = Convert.ToInt32(strBytes[25], 16);
                            if (nVendorVersion < 10)
                            {
                                strVersion = strVersion + ".0" + nVendorVersion;                                
                            }
                            else
                            {
                                strVersion = strVersion + "." + nVendorVersion;
                            }
                            DebugView("strVersion" + strVersion);

                            System.Threading.Thread.Sleep(500);
                       }
                    }
                }
            }
            catch (System.Exception)
            {
                strVersion = "";

            }
            return strVersion;
        }

        /// <summary>
        /// Sets the first byte of unit 11 to 0x80 and writes the bytes back. A device whose read
        /// returns nothing is skipped.
        /// </summary>
        public void SetGC553IspMode()
        {
            try
            {
                foreach (string s in strDeviceList)
                {
                    if (s != null && s.Length > 0)
                    {
                        String strExtension = GetExtensionUnit(s, 11);
                        String[] strBytes = strExtension.Split(' ');
                        // Splitting an empty read still yields one empty token, which is why this
                        // tests the text length rather than the array length.
                        if (strExtension.Length > 0)
                        {
                            // A non-empty read always has at least one token, so index 0 exists
                            // here.
                            strBytes[0] = "80";
                            byte[] ArrayByte = new Byte[1024];
                            int i = 0;
                            foreach (String s1 in strBytes)
                            {
                                if (s1.Length > 0 && s1 != null)
                                {
                                    int v = Convert.ToInt32(s1, 16);
                                    ArrayByte[i] = Convert.ToByte(v);
                                    i++;
                                }
                            }

                            StringBuilder strName = new StringBuilder(s.Length);
                            strName.Append(s);
                            UVCDeviceControl.SetExtensionUnit(strName, 11, ArrayByte, i);
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Reads extension unit nExtensionID of the named device into a 1024-byte buffer and
        /// returns the bytes as uppercase hex without padding, separated by single spaces. Example:
        /// bytes 0x01, 0x0A, 0xFF give "1 A FF". A blank device name, a read reporting zero bytes,
        /// or an exception each give an empty string.
        /// </summary>
        private String GetExtensionUnit(string CurrentDevice, int nExtensionID)
        {
            try
            {
                string strExtensionValue = "";
                if (CurrentDevice == null || CurrentDevice.Length <= 0)
                {
                    return "";
                }

                StringBuilder strName = new StringBuilder(CurrentDevice.Length);
                strName.Append(CurrentDevice);
                byte[] ArrayByte = new Byte[1024];

                int i = 0;
                // The native call writes the number of bytes it filled into i; its bool result is
                // ignored.
                UVCDeviceControl.GetExtensionUnit(strName, nExtensionID, ArrayByte, ref i);


                for (int j = 0; j < i; j++)
                {
                    string s = ArrayByte[j].ToString("X");

                    // The first token is stored on its own so the result never starts with a
                    // space.
                    if (!string.IsNullOrWhiteSpace(strExtensionValue))
                    {
                        strExtensionValue = string.Format("{0} {1}", strExtensionValue, s);
                    }
                    else
                    {
                        strExtensionValue = s;
                    }
                }

                DebugView("strExtension" + strExtensionValue);
                return strExtensionValue;
            }
            catch (System.Exception)
            {

            }
            return "";
        }

        /// <summary>
        /// Calls, including their argument expressions, are removed at compile time unless DEBUG or
        /// TRACE is defined; the body is empty, so nothing is output in either case.
        /// </summary>
        [Conditional("DEBUG"), Conditional("TRACE")]
        private void DebugView(string strDebug, params object[] args)
        {
        }
    }
}
