using System;
using System.Runtime.InteropServices;

internal partial class Module
{
    #region Imported dll calls
    [DllImport("hostapi")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig), System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int LoadTypeLibEx(ushort* szFile, int regkind, ITypeLib** pptlib);


    [DllImport("hostapi")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig), System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _DllMainCRTStartup(void* @hinstDLL, uint fdwReason, void* @lpvReserved);

    [DllImport("hostapi")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig), System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint dwMilliseconds);

    [DllImport("hostapi")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig), System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedExchange(int* Target, int Value);

    #endregion

    #region DllMain()
    public static unsafe int DllMain(HINSTANCE__ *hModule, uint dwReason , void *lpvReserved)
    {
        // Return success to the loader here, so that if the
        // CRT initializaiton code in _DllMainCRTStartup fails due to
        // a .NET version mismatch, the native caller can get the failure
        // status and provide an appropriate error message to the user
        // instead of the process exiting with no error messages printed
        //
        return 1;
    }
    #endregion

    #region CRT initialization
    /// <summary>
    /// Starts the native runtime once per process; a caller that finds another thread starting it
    /// waits until that is done. A failed start throws, so minitialize can report it.
    /// </summary>
    public static unsafe void __crt_dll_initialize()
    {
        fixed (int* crtLock = &m_crtLock)
        {
            while (InterlockedExchange(crtLock, 1) != 0)
            {
                Sleep(1);
            }
            try
            {
                if (!m_crtStarted)
                {
                    if (_DllMainCRTStartup(null, 1, null) == 0)
                    {
                        throw new ApplicationException("The native runtime could not be started.");
                    }
                    m_crtStarted = true;
                }
            }
            finally
            {
                InterlockedExchange(crtLock, 0);
            }
        }
    }

    public static unsafe void __crt_dll_terminate()
    {
        fixed (int* crtLock = &m_crtLock)
        {
            while (InterlockedExchange(crtLock, 1) != 0)
            {
                Sleep(1);
            }
            if (m_crtStarted)
            {
                _DllMainCRTStartup(null, 0, null);
                m_crtStarted = false;
            }
            InterlockedExchange(crtLock, 0);
        }
    }

    private static int m_crtLock;
    private static bool m_crtStarted;
    #endregion
}
