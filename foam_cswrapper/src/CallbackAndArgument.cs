using System;
using System.Runtime.InteropServices;


namespace foam_cswrapper
{
    /// <summary>
    /// This class holds a Callback and the Argument
    /// used for non-global callback handling.
    /// </summary>
    internal class CallbackAndArgument : IDisposable
    {
        internal Delegate CallBack
        {
            get;
            private set;
        }

        internal object Argument
        {
            get;
            private set;
        }

        internal Type CallBackType
        {
            get;
            private set;
        }

        internal IntPtr ID
        {
            get;
            private set;
        }


        /// <summary>
        /// Takes the callback type from the delegate's runtime type.
        /// </summary>
        public CallbackAndArgument(Delegate cb, object arg)
            : this(cb, cb.GetType(), arg)
        {
        }

        public CallbackAndArgument(Delegate cb, Type cbtype, object arg)
        {
            this.CallBack = cb;
            this.CallBackType = cbtype;
            this.Argument = arg;

            //generate a unique cookie for this instance to get the correct callback in the internal callback
            this.ID = Marshal.StringToHGlobalAnsi(Guid.NewGuid().ToString().Substring(0, 8));
        }

        #region IDisposable Members

        /// <summary>
        /// Frees the unmanaged cookie; ID must not be passed to native code after this.
        /// </summary>
        public void Dispose()
        {
            Marshal.FreeHGlobal(this.ID);
        }

        #endregion
    }
}
