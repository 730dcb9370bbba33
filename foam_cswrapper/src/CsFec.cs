using System;
using System.Runtime.InteropServices;

namespace foam_cswrapper
{
    /// <summary>
    /// Managed access to the native error state. Every native entry point is declared twice, once
    /// for each library build, and the wrappers below choose one at runtime.
    /// </summary>
    public class CsFec
    {
        #region Enums

        /// <summary>
        /// The numeric values must match the codes the native library reports. GetErrorString(int)
        /// turns them into names, so renaming a member changes that output.
        /// </summary>
        public enum FecErr
        {
            FecSuccess                 =       0,
            FecAnsiErr                 =       1,  /*  lower-level ANSI errors             */
            FecWinErr                  =       2,  /*  windows API errors                  */
            FecSockErr                 =       3,  /*  vital Windsock errors               */
            FecSnfsErr                 =       4,  /*  lower-level SNFS errors             */
            /// <summary>
            /// Library codes start at 0x1000. Lower-level and subsystem errors are grouped by their
            /// high byte, for example 0x3000 for FOAM, 0x3200 for config and 0x4300 for fax.
            /// </summary>
            FecNoMemory                =    0x1000,  /*  Memory allocation error             */
            FecLogOpen                 =    0x1001,  /*  Can't open log file                 */
            FecBaseCfg                 =    0x1002,  /*  Can't open base configuration file  */
            FecBaseDirUndefined        =    0x1003,  /*  FC_HOME variable not set            */
            FecHostUndefined           =    0x1004,  /*  Can't get host name                 */
            FecUidPortUndefined        =    0x1005,  /*  UID port not defined in configfile  */
            FecCfgPortUndefined        =    0x1006,  /*  Config Port not def in configfile   */
            FecNetworkError            =    0x1007,  /*  Netwerk error                       */
            FecInternalError           =    0x1008,  /*  Internal Galrarel error               */
            FecNotInitialized          =    0x1009,  /*  TAPI / inic object not initialized  */
            FecAlreadyInitialized      =    0x100A,  /*  TAPI / inic object was already init */
            FecInvArg                  =    0x100B,  /*  Invalid argument sent               */
            FecFileNotFound            =    0x100C,  /*  File or Module not found            */
            FecConversionError         =    0x100D,  /*  Conversion error                    */
            FecTempError               =    0x100E,  /*  Temporary error, retry later        */
            FecMissingParameter        =    0x100F,  /*  Mandatory parameter missing         */
            FecWrongMsgType            =    0x1010,  /*  Unsupported message type            */

            /// <summary>
            /// FecFecLibErr is written out explicitly here, while the following groups restart at
            /// their own base values.
            /// </summary>
            FecFecLibErr               =    0x2000,

            /* --- FOAM error codes ---------------------------- */
            FecFoamInvConnType         =    0x3000,
            FecFoamInvConnHandle       =    0x3001,
            FecFoamConnClosed          =    0x3002,
            FecFoamMoreData            =    0x3003,
            FecFoamRemoteAbort         =    0x3004,
            FecFoamEndOfTransmission   =    0x3005,
            FecFoamInvChar             =    0x3006,
            FecFoamInvArg              =    0x3007,
            FecFoamInvData             =    0x3008,
            FecFoamInvType             =    0x3009,
            FecFoamWriteStream         =    0x300A,
            FecFoamSyntaxErr           =    0x300B,
            FecFoamEof                 =    0x300C,
            FecFoamSeekFailed          =    0x300D,
            FecFoamBreakRequested      =    0x300E,
            FecFoamConnBroken          =    0x300F,
            FecFoamMsgSize             =    0x3010,
            FecFoamMsgType             =    0x3011,
            FecFoamTimeout             =    0x3012,

            /* --- LOG errors ---------------------------------- */
            FecLogInvArg               =    0x3100,

            /* --- CONFIG errors ------------------------------- */
            FecCfgNoCmd                =    0x3200,
            FecCfgInvCmd               =    0x3201,
            FecCfgNoName               =    0x3202,
            FecCfgNoData               =    0x3203,
            FecCfgFileNotFound         =    0x3204,
            FecCfgFileNotLocked        =    0x3205,
            FecCfgFileCorrupt          =    0x3206,
            FecCfgFileCreate           =    0x3207,
            FecCfgPathCreate           =    0x3208,
            FecCfgFileLocked           =    0x3209,
            FecCfgCreateLock           =    0x320A,
            FecCfgLockNotHeld          =    0x320B,
            FecCfgFileWrite            =    0x320C,
            FecCfgFileUnexpected       =    0x320D,
            FecCfgOpenDir              =    0x320E,
            FecCfgEntryNotFound        =    0x320F,
            FecCfgStopRequested        =    0x3210,

            /* ---  UID errors --------------------------------- */
            FecUidCfgFileAccess        =    0x3300,

            /* ---  CTRL errors -------------------------------- */
            FecCtrlInvConnType         =    0x3400,
            FecCtrlInvMsgType          =    0x3401,
            FecCtrlMissingPar          =    0x3402,
            FecCtrlInvJobId            =    0x3403,

            /* --- FEC library start errors -------------------- */
            FecInitAgain               =    0x3800,
            FecInitLoadLibrary         =    0x3801,
            FecInitMapFunction         =    0x3802,

            /* --- WINDSOCK specific errors -------------------- */
            FecWsaSysNotReady          =    0x3900,
            FecWsaNotSupported         =    0x3901,
            FecWsaInProgress           =    0x3902,
            FecWsaProcLim              =    0x3903,
            FecWsaFault                =    0x3904,

            /* --- DOCSERV specific errors --------------------- */
            FecDocNoSuchDocument       =    0x3A00,
            FecDocNoSuchFormat         =    0x3A01,

            /* ISDN specific errors ------------------------ */
            FEC_ISDN_OK                     =   0x4000,
            FEC_ISDN_NO_MEM                 =   0x4001,     /* No memory                                             */
            FEC_ISDN_RENAME_ERROR           =   0x4002,     /* Rename status file failed                             */
            FEC_ISDN_BUG                    =   0x4003,     /* program bug                                           */
            FEC_ISDN_DCH_START_FAILED       =   0x4004,     /* Start new dchan. failed                               */
            FEC_ISDN_OPEN_CONFIG_FAILED     =   0x4005,     /* Cannot open ISDN configuration                        */
            FEC_ISDN_OPEN_JOB_FAILED        =   0x4006,     /* Cannot open job file                                  */
            FEC_ISDN_OPEN_STATUS_FAILED     =   0x4007,     /* Cannot open status file                               */
            FEC_ISDN_REOPENSTATUS_FAILED    =   0x4008,     /* Cannot re-open status file                            */
            FEC_ISDN_DCH_EXEC               =   0x4009,     /* Cannot execute new dchan process (bchan->dchan through SIGCHLD) */
            FEC_ISDN_CANT_STAT_REQ_DIR      =   0x400A,     /* Cannot stat request directory                         */
            FEC_ISDN_REQ_IS_NO_DIR          =   0x400B,     /* Request directory is no directory                     */
            FEC_ISDN_CANT_STAT_TMP_DIR      =   0x400C,     /* Cannot stat temp directory (bchan->dchan through SIGCHLD) */
            FEC_ISDN_TMP_IS_NO_DIR          =   0x400D,     /* Tempdirectory is no directory (bchan->dchan  through SIGCHLD) */
       	    FEC_ISDN_CANT_OPEN_REQ_DIR      =   0x400E,     /* Cannot open request directory (bchan->dchan  through SIGCHLD) */
            FEC_ISDN_CANTCREATE             =   0x400F,     /* Cannot create (temp) file */
            FEC_ISDN_NO_MSG                 =   0x4010,     /* No messages for bchan waiting, wait for message from dchannel                 */
            FEC_ISDN_ILLEGAL_PARAM          =   0x4011,     /* job parameter is illegal                              */
            FEC_ISDN_DCH_DIED               =   0x4012,     /* ISDN Controller died (on statusfile lock) */
            FEC_ISDN_NO_PID		          =   0x4013,	   /* No Pid for DChannel controller */
            FEC_ISDN_SIGHUP			 =	0x4014,	   /* Linux only: SIGHUP is lost */
            FEC_ISDN_NO_POLLFILE            =   0x4015,     /* dchannel couldnt find pollfile */
            FEC_ISDN_BCH_EXEC               =   0x4016,     /* couldnt do new dchannel-controller after system-update */

            /* --- ISDN call states --- */
            FEC_ISDN_NORMAL_CALL_CLEARING   =   0x4100,     /* sent/recv a cause which we cant detect */

            /* --- remembered ISDNcauses --- */
            FEC_ISDN_ERR_GET_JOBPARAM_FAILED =  0x4101,     /* Cannot get job parameter; conffile dont found */
            FEC_ISDN_ERR_CRASH              =   0x4102,     /* Got signal (SI_SEGV), process dies */
            FEC_ISDN_ERR_LOCAL_BUSY         =   0x4103,     /* Line is busy */
            FEC_ISDN_ERR_NETWORK_BUSY       =   0x4104,     /* network-side busy */
            FEC_ISDN_ERR_REMOTE_BUSY        =   0x4105,     /* remote-side busy */
            FEC_ISDN_ERR_NO_ANSWER          =   0x4106,     /* call not accepted */
            FEC_ISDN_ERR_ILLEGAL_NUMBER     =   0x4107,     /* access information discarded (?) */
            FEC_ISDN_ERR_NO_CALLED_PARTY    =   0x4108,     /* nobody to answer */
            /* following: lost connection at different times */
            FEC_ISDN_ERR_CALL_LOST          =   0x4109,
       	    FEC_ISDN_ERR_USER_ABORT         =   0x410A, 	 /* ISDN communication aborted by kernel-disconnect */

            /* --- ISDN-daemon Errors --- */
            FEC_DCHAN_OPEN_CONFIG_FAILED    =   0x4200,     /* Cannot open configuration for mdm in dchan */
            FEC_DCHAN_MDMINIT_FAILED        =   0x4201,     /* mdminit in dchan failed */
            FEC_DCHAN_SIGHUP                =   0x4202,     /* Dchan daemon died on hang-up signal */
            FEC_DCHAN_SIGCHLD               =   0x4203,     /* Dchan daemon died on child signal */

            /* END ISDN errors -------------------------------------------------------------------------*/

            /* FAX specific errors - */
            FEC_FAX_END_OF_FAX              =       0x4300,
            FEC_FAX_ERR_NO_MEM              =       0x4301,  /* No memory*/
            FEC_FAX_ERR_CRASH               =       0x4302,  /*  Got signal (SI_SEGV), process dies   */
            FEC_FAX_ERR_PANIC               =       0x4303,  /*  Unable to save data of TIFF buffer   */
            FEC_FAX_ERR_SEGV                =       0x4304,  /*  Got signal (SI_SEGV), internal error */
            FEC_FAX_ERR_ARGUMENTS           =       0x4305,  /*  Arguments of the process missed      */
            FEC_FAX_ERR_OPEN_CONFIG_FAILED  =       0x4306,  /*  Cannot open configuration in general*/
            FEC_FAX_ERR_OPEN_JOB_FAILED     =       0x4307,  /*  Cannot open job file                 */
            FEC_FAX_ERR_OPEN_STATUS_FAILED  =       0x4308,  /*  Cannot open status file              */
            FEC_FAX_ERR_UNSUPPORTED_IMAGE_TYPE  =   0x4309,  /* Unsupported format of image file     */
            FEC_FAX_ERR_OPEN_TX_IMAGE           =   0x430A,  /* can't open TX file                   */
            FEC_FAX_ERR_OPEN_RX_IMAGE           =   0x430B,  /* can't open image file                */

            FEC_FAX_ERR_NO_SERNUM               =   0x430C,  /*  no serial number available          */
            FEC_FAX_ERR_NO_OEM_CODE             =   0x430D,  /*  no OEM-code available               */

            FEC_FAX_ERR_FILE_IO_ERROR           =   0x430E,  /* unable to read or write in files     */

            FEC_FAX_ERR_CODING_ERROR            =   0x430F,

            FEC_FAX_ERR_NO_ANSWER               =   0x4310,
            FEC_FAX_ERR_NEG_CONFIRM             =   0x4311,
            FEC_FAX_ERR_FTT_ONLY                =   0x4312,
            FEC_FAX_ERR_PPR_ONLY                =   0x4313,
            FEC_FAX_ERR_RETRY_ERROR             =   0x4314,
            FEC_FAX_ERR_DCN_RECEIVED            =   0x4315,
            FEC_FAX_ERR_NO_MORE_RX_DATA         =   0x4316,
            FEC_FAX_ERR_BFT_INCOMPATIBLE        =   0x4317,
            FEC_FAX_ERR_CANT_POLL               =   0x4318,
            FEC_FAX_ERR_T30_ERROR               =   0x4319,
            FEC_FAX_ERR_DISCONNECT              =   0x431A,

            FEC_FAX_ERR_TX_TIMEOUT              =   0x431B,
            FEC_FAX_ERR_LAPI_ERROR              =   0x431C,
            FEC_FAX_ERR_G3_64K_FAILED           =   0x431D,

            /* Max code */
            FecMax                     =       0x431E

        }
        #endregion     // enums

        #region Structs

        /// <summary>
        /// Mirrors the native error record returned by value: a code followed by a union of
        /// subsystem details, so the record passed back to FecGetErrText has the native size.
        /// </summary>
        public struct FecErrInf
        {
            public FecErr  code;
            public details detail;

            // C++ TYPE: union details
            [StructLayout(LayoutKind.Explicit)]
            public struct details
            {
                /// <summary>
                /// All three members share offset 0 and overlay the same four bytes. Read the
                /// member that fits the code group, ansi for FecAnsiErr, for example.
                /// </summary>
                [FieldOffset(0)]    public int ansi;
                [FieldOffset(0)]    public uint win;
                [FieldOffset(0)]    public int snfs;
            }
        }
        #endregion

        #region LibInterop

        /// <summary>
        /// The names "foam" and "foam64" resolve to separate native binaries. Only the one chosen
        /// by Is64Bit is ever called, so the other may be absent at runtime.
        /// </summary>
        [DllImport("foam", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = false, EntryPoint = "FecGetErr")]
        private static extern FecErrInf
        Fec32GetErr();

        [DllImport("foam64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = false, EntryPoint = "FecGetErr")]
        private static extern FecErrInf
        Fec64GetErr();

        /// <summary>
        /// The native side returns a pointer to a string it owns. The wrappers only copy it and
        /// never free it.
        /// </summary>
        [DllImport("foam", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = false, EntryPoint = "FecGetErrText")]
        private static extern IntPtr
        Fec32GetErrText(FecErrInf Error);

        [DllImport("foam64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = false, EntryPoint = "FecGetErrText")]
        private static extern IntPtr
        Fec64GetErrText(FecErrInf Error);

        [DllImport("foam", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = false, EntryPoint = "FecGetErrMsg")]
        private static extern IntPtr
        Fec32GetErrMsg();

        [DllImport("foam64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = false, EntryPoint = "FecGetErrMsg")]
        private static extern IntPtr
        Fec64GetErrMsg();

        #endregion

        #region LibInterface

        /// <summary>
        /// Cached bitness result. It stays false until Is64Bit has run for the first time.
        /// </summary>
        private static bool bIs64Bit = false;
        private static volatile bool bIs64Initialized = false;

        /// <summary>
        /// Decided lazily on first access. The flag is set after detection, and there is no
        /// locking, so concurrent first calls can both run detection. They reach the same result.
        /// </summary>
        static bool Is64Bit
        {
            get
            {
                // init if required
                if (bIs64Initialized == false)
                {
                    // really a mono runtime ? If yes default to 32bit
                    if (Type.GetType("Mono.Runtime") != null)
                    {
                        // Under Mono the 32-bit library is always chosen, whatever the pointer
                        // size. A 64-bit Mono process therefore calls "foam".
                        bIs64Bit = false;
                    }
                    else
                    {
                        // not a mono runtime...

                        // if the size of an IntPtr is 4, we are sure to work with a 32bit runtime
                        if (Marshal.SizeOf(typeof(IntPtr)) == 4)
                        {
                            // A 4-byte IntPtr means a 32-bit process. An 8-byte IntPtr means a
                            // 64-bit process.
                            bIs64Bit = false;
                        }
                        // if the size of an IntPtr is 8, we are sure to work with a 64bit runtime
                        else if (Marshal.SizeOf(typeof(IntPtr)) == 8)
                        {
                            // Any other IntPtr size leaves the default of false, which selects the
                            // 32-bit library.
                            bIs64Bit = true;
                        }
                    }

                    // set - we are initialized just now
                    bIs64Initialized = true;
                }

                // return the result
                return bIs64Bit;
            }
        }

        /// <summary>
        /// Returns the error record of the most recent failed library call, read from the library
        /// built for the current process.
        /// </summary>
        internal static FecErrInf FecGetErr()
        {
           if (Is64Bit)
                return Fec64GetErr();
           else
                return Fec32GetErr();
        }

        /// <summary>
        /// Returns a native ANSI string pointer describing the given error. The caller copies it
        /// before later library calls can replace the text.
        /// </summary>
        internal static IntPtr FecGetErrText(FecErrInf Error)
        {
            if (Is64Bit)
                return Fec64GetErrText(Error);
            else
                return Fec32GetErrText(Error);
        }

        /// <summary>
        /// Returns a native ANSI pointer to the last error message without taking an error record.
        /// </summary>
        internal static IntPtr FecGetErrMsg()
        {
            if (Is64Bit)
                return Fec64GetErrMsg();
            else
                return Fec32GetErrMsg();
        }

        #endregion


        #region FecErrorInterface

        /// <summary>
        /// gets description of the last occured error
        /// </summary>
        /// <returns>error info</returns>
        public static FecErrInf GetErrorString(ref string buf)
        {
            // get error code
            FecErrInf stErrorInfo = FecGetErr();

            // receive textual desctiption
            IntPtr ptrErrText = FecGetErrText(stErrorInfo);

            // convert to string
            buf = Marshal.PtrToStringAnsi(ptrErrText);

            // Besides the returned record, buf is overwritten. It becomes null if the library
            // returned a null pointer, because PtrToStringAnsi yields null for IntPtr.Zero.
            return stErrorInfo;

        }

        /// <summary>
        /// gets description of the last occured error using FecGetErrMsg()
        /// </summary>
        /// <returns>error string</returns>
        public static string GetErrorString()
        {
            // get text of last error
            IntPtr ptrErrorMessage = FecGetErrMsg();

            // convert message to string
            string errorMessage = Marshal.PtrToStringAnsi(ptrErrorMessage);

            // Returns null when the native message pointer is null.
            return errorMessage;

        }


        /// <summary>
        /// Maps a raw code to its enum member name, for example 0x3012 to "FecFoamTimeout". A
        /// number without a member comes back as its decimal text, for example 99 gives "99".
        /// </summary>
        public static string GetErrorString(int arg_iErrorCode)
        {
            return ((FecErr)(arg_iErrorCode)).ToString();
        }

        /// <summary>
        /// displays last error
        /// </summary>
        /// <param name="LastError">last exception</param>
        public static void DisplayError(Exception LastError)
        {
        }

        /// <summary>
        /// displays last error with user message
        /// </summary>
        /// <param name="LastError">last exception</param>
        /// <param name="sCaption">user defined caption</param>
        public static void DisplayError(Exception LastError, string sCaption)
        {
        }

        #endregion     // FecErrorInterface
    }
}
