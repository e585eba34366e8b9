/*
 * Wraps one native UVC device-control instance. The constructor creates it, and each public method
 * passes the stored handle, plus its own arguments, to the matching export. Dispose or the
 * finalizer releases it at most once, because the handle is zeroed afterwards. Calls made after
 * release pass a zero handle to the native side.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace UVCDeviceControl
{
    internal class CUVCDeviceControl : IDisposable
    {
        /// <summary>
        /// Native instance handle; IntPtr.Zero once released.
        /// </summary>
        private IntPtr m_pUVCDeviceControl;

        #region DLL接口声明
        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateInstance();

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DisposeInstance(IntPtr pInstance);

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetDeviceCount(IntPtr pInstance,ref int nCount);

        /// <summary>
        /// The StringBuilder is marshalled as a writable character buffer whose capacity limits how
        /// much the native side may write.
        /// </summary>
        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetDeviceDisplayName(IntPtr pInstance, int nIndex , System.Text.StringBuilder strDisplayname );

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool SetExtensionUnit(IntPtr pInstance,StringBuilder strDisplayname, int nID, Byte[] ArrayContent ,int nSize);

        /// <summary>
        /// nSize is passed by reference; UVCExtensionMethod starts it at 0 and reads back the byte
        /// count.
        /// </summary>
        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetExtensionUnit(IntPtr pInstance,StringBuilder strDisplayname, int nID, Byte[] ArrayContent, ref int nSize);
        #endregion

        public CUVCDeviceControl()
        {
            m_pUVCDeviceControl = CreateInstance();
        }

        ~CUVCDeviceControl()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (m_pUVCDeviceControl != IntPtr.Zero)
            {
                DisposeInstance(m_pUVCDeviceControl);
                m_pUVCDeviceControl = IntPtr.Zero;
            }

            // Only an explicit Dispose suppresses finalization; the finalizer calls this with
            // false.
            if (bDisposing) GC.SuppressFinalize(this);
        }
                
        public bool GetDeviceCount( ref int nCount)
        {
            return GetDeviceCount( m_pUVCDeviceControl, ref  nCount);
        }

        public bool GetDeviceDisplayName(int nIndex, System.Text.StringBuilder strDisplayname )
        {
            return GetDeviceDisplayName(m_pUVCDeviceControl, nIndex , strDisplayname );
        }
        public bool SetExtensionUnit( System.Text.StringBuilder strDisplayname , int nID, Byte[] ArrayContent , int nSize)
        {
            return SetExtensionUnit(m_pUVCDeviceControl, strDisplayname , nID, ArrayContent,nSize);
        }
        public bool GetExtensionUnit(System.Text.StringBuilder strDisplayname , int nID, Byte[] ArrayContent , ref int nSize)
        {
            return GetExtensionUnit(m_pUVCDeviceControl, strDisplayname, nID, ArrayContent ,ref nSize);
        }
    }
}
