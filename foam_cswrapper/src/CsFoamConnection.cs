///////////////////////////
// Foam wrapper in C#	 //
///////////////////////////

using System;
using System.Runtime.InteropServices;

namespace foam_cswrapper
{
 /// <summary>
 /// Wraps a connection handle from a native "foam" library so it can act as a TCP-style client, as
 /// a listening server, or as the handle handed to a server for each accepted client, and sends and
 /// receives data units over it. Each native entry point is imported twice, from "foam" and from
 /// "foam64", and the internal routing methods pick one through Is64Bit. The instance keeps its
 /// handle in connection, and IsOk means that handle is nonzero. Connect and listen methods release
 /// any held handle first, store the new one, then cache its local port and name. Listening
 /// registers one static callback plus a dictionary entry keyed by an ID, which the native side
 /// passes back so OnFoamConnect_static can find the user's delegate and argument.
 /// </summary>
 public class CsFoamConnection : IDisposable
 {
  /// <summary>
  /// Cdecl matches the imports; the native side calls back with a pointer to the client's endpoint
  /// string, the new client handle and the pArg that was given to FoamListen.
  /// </summary>
  [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public delegate int FOAM_ON_CONNECT(ref System.IntPtr szConn,System.IntPtr hCon, System.IntPtr pArg);
  /// <summary>
  /// Kept in a static field so the delegate marshalled to native code stays reachable by the
  /// garbage collector while the native side may still call it; it is created once and reused by
  /// every listen.
  /// </summary>
  private static FOAM_ON_CONNECT FOAM_ON_CONNECTReference;
  
  //Declare the prototype of delegate
  public delegate int  OnConnectDelegate(string sConn, Object oConn, Object pArg);

  /// <summary>
  /// Maps each ID passed to FoamListen as pArg to its delegate and argument; Dictionary.Add throws
  /// on a duplicate ID, which startListen's catch absorbs.
  /// </summary>
  private static System.Collections.Generic.Dictionary<System.IntPtr, CallbackAndArgument> OnConnectArguments;

  /// <summary>
  /// The zero handle, which IsOk treats as having no connection.
  /// </summary>
  public static IntPtr NULLConnection=IntPtr.Zero;

  
  #region Externals for 32 and 64 bit
  /// <summary>
  /// DllImport loads a library only on the first call to one of its entries, so only the library
  /// chosen by Is64Bit needs to exist on the machine.
  /// </summary>
  [DllImport("foam", EntryPoint = "FoamListen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam32Listen(IntPtr pInterface, FOAM_ON_CONNECT pCB, IntPtr pArg, int lFlags);

  [DllImport("foam64", EntryPoint = "FoamListen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam64Listen(IntPtr pInterface, FOAM_ON_CONNECT pCB, IntPtr pArg, int lFlags);


  [DllImport("foam", EntryPoint = "FoamConnect", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam32Connect(IntPtr pDest);

  [DllImport("foam64", EntryPoint = "FoamConnect", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam64Connect(IntPtr pDest);

  [DllImport("foam", EntryPoint = "FoamConnectTcpTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam32ConnectTcpTimeout(IntPtr pDest, UInt32 to_msec);

  [DllImport("foam64", EntryPoint = "FoamConnectTcpTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam64ConnectTcpTimeout(IntPtr pDest, UInt32 to_msec);


  [DllImport("foam", EntryPoint = "FoamDisconnect", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern Int32 Foam32Disconnect(IntPtr hCon);

  [DllImport("foam64", EntryPoint = "FoamDisconnect", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern Int32 Foam64Disconnect(IntPtr hCon);

  [DllImport("foam", EntryPoint = "FoamClientBreak", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  internal static extern Int32 Foam32ClientBreak(IntPtr hCon);

  [DllImport("foam64", EntryPoint = "FoamClientBreak", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern Int32 Foam64ClientBreak(IntPtr hCon);

  
  [DllImport("foam", EntryPoint = "FoamGetLocalPort", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern UInt16 Foam32GetLocalPort(IntPtr hCon);

  [DllImport("foam64", EntryPoint = "FoamGetLocalPort", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern UInt16 Foam64GetLocalPort(IntPtr hCon);

  [DllImport("foam", EntryPoint = "FoamGetLocalName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam32GetLocalName(IntPtr hCon);

  [DllImport("foam64", EntryPoint = "FoamGetLocalName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam64GetLocalName(IntPtr hCon);


  [DllImport("foam", EntryPoint = "FoamReceive", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam32Receive(IntPtr hCon);

  [DllImport("foam64", EntryPoint = "FoamReceive", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam64Receive(IntPtr hCon);

  [DllImport("foam", EntryPoint = "FoamReceiveTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam32ReceiveTimeout(IntPtr hCon, UInt32 ulSecs);

  [DllImport("foam64", EntryPoint = "FoamReceiveTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern IntPtr Foam64ReceiveTimeout(IntPtr hCon, UInt32 ulSecs);


  [DllImport("foam", EntryPoint = "FoamSend", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern Int32 Foam32Send(IntPtr hCon, IntPtr hData);

  [DllImport("foam64", EntryPoint = "FoamSend", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  private static extern Int32 Foam64Send(IntPtr hCon, IntPtr hData);
 #endregion

  /// <summary>
  /// Volatile so other threads see the flag once set; a race only recomputes the same value, since
  /// the checks have no side effects.
  /// </summary>
  static volatile bool bIs64Initialized = false;
  static bool bIs64Bit = false;
  private static bool Is64Bit
  {
    get
    {
     if (!bIs64Initialized)
     {
      // Under Mono the 32-bit library is chosen whatever the pointer size; otherwise a 4-byte
      // IntPtr gives false, an 8-byte one true, and any other size leaves the default false.
      if (Type.GetType("Mono.Runtime") != null)
       { bIs64Bit=false; }

      else if (Marshal.SizeOf(typeof(IntPtr)) == 4)
      { bIs64Bit=false; }

      else if (Marshal.SizeOf(typeof(IntPtr)) == 8)
      { bIs64Bit=true; }

     bIs64Initialized = true;
     }

     return bIs64Bit;
    }
  }

 #region Internal routing methods
  internal static IntPtr FoamListen(IntPtr pInterface, FOAM_ON_CONNECT pCB, IntPtr pArg, int lFlags)
  {
   if(Is64Bit)
    return Foam64Listen(pInterface, pCB, pArg, lFlags);
   else
    return Foam32Listen(pInterface, pCB, pArg, lFlags);
  }
  
  internal static IntPtr FoamConnect(IntPtr pDest)
  {
   if(Is64Bit)
    return Foam64Connect(pDest);
   else
    return Foam32Connect(pDest);
  }
  
  internal static IntPtr FoamConnectTcpTimeout(IntPtr pDest, UInt32 to_msec)
  {
   if(Is64Bit)
    return Foam64ConnectTcpTimeout(pDest, to_msec);
   else
    return Foam32ConnectTcpTimeout(pDest, to_msec);
  }

  internal static Int32 FoamDisconnect(IntPtr hCon)
  {
   if(Is64Bit)
    return Foam64Disconnect(hCon);
   else
    return Foam32Disconnect(hCon);
  }
  
  internal static Int32 FoamClientBreak(IntPtr hCon)
  {
   if(Is64Bit)
    return Foam64ClientBreak(hCon);
   else
    return Foam32ClientBreak(hCon);
  }
  
  /// <summary>
  /// Reads the cached field instead of the property, so the choice depends on Is64Bit having run
  /// before; within this class it is called only after a listen or connect call has done that.
  /// </summary>
  internal static UInt16 FoamGetLocalPort(IntPtr hCon)
  {
   if(bIs64Bit)
    return Foam64GetLocalPort(hCon);
   else
    return Foam32GetLocalPort(hCon);
  }

  internal static IntPtr FoamGetLocalName(IntPtr hCon)
  {
   if(bIs64Bit)
    return Foam64GetLocalName(hCon);
   else
    return Foam32GetLocalName(hCon);
  }
  
  internal static IntPtr FoamReceive(IntPtr hCon)
  {
   if(Is64Bit)
    return Foam64Receive(hCon);
   else
    return Foam32Receive(hCon);
  }
  
  internal static IntPtr FoamReceiveTimeout(IntPtr hCon, UInt32 ulSecs)
  {
   if(Is64Bit)
    return Foam64ReceiveTimeout(hCon, ulSecs);
   else
    return Foam32ReceiveTimeout(hCon, ulSecs);
  }
  
  internal static Int32 FoamSend(IntPtr hCon, IntPtr hData)
  {
   if(Is64Bit)
    return Foam64Send(hCon, hData);
   else
    return Foam32Send(hCon, hData);
  }
 #endregion

  /// <summary>
  /// Cached at connect or listen time; reset to 0 when the handle is released.
  /// </summary>
  public ushort Port
  {
    get {return m_Port;}
  }

  public string IpAddress
  {
    get {return ip;}
  }


  #region Constructors & Destructors
  

  /// <summary>
  /// Makes Dispose act once, so a finalizer run after an explicit Dispose does nothing.
  /// </summary>
  private bool disposed=false;
  
  /// <summary>
  /// When true, Dispose closes the native handle; when false, the handle is left open for its other
  /// holder.
  /// </summary>
  internal bool m_bAutoDisconnect=false;
  internal System.IntPtr connection=IntPtr.Zero;
  public bool bDisplayErrors=false;
  
  internal UInt16 m_Port = 0;
  internal string ip = null;


  /// <summary>
  /// Wraps a handle obtained elsewhere, such as one passed to the connect callback; port and name
  /// are not cached here, so Port stays 0 and IpAddress null.
  /// </summary>
  public CsFoamConnection(System.IntPtr arg_hCon, bool arg_bAutoDisconnect)
  {
	  connection=arg_hCon;
	  m_bAutoDisconnect=arg_bAutoDisconnect;
  }
	
  /// <summary>
  /// Starts with no handle; IsOk is false until a connect or listen succeeds.
  /// </summary>
  public CsFoamConnection(bool arg_bAutoDisconnect)
  {
	  m_bAutoDisconnect=arg_bAutoDisconnect;
  }

  /// <summary>
  /// Connects at once with auto-disconnect on; connectToServer catches its own exceptions, so a
  /// failed connection yields an object whose IsOk is false rather than an exception.
  /// </summary>
  public CsFoamConnection(string arg_sClientInterface)
  {
    connection=IntPtr.Zero;
    m_bAutoDisconnect=true;
    connectToServer(arg_sClientInterface);
  }
  
  //destructor
	~CsFoamConnection()
	{
		// Finalization goes through the same path, so an auto-disconnecting object that was never
		// disposed still closes its handle when collected.
		Dispose();
	}
	
	public void Dispose()
	{
		if (!this.disposed)
		{
			// The nested ifs disconnect only when a handle exists and auto-disconnect is set;
			// disposed is set in every case, and connection itself is not cleared.
			if (this.IsOk())
			if (this.m_bAutoDisconnect)
			{
				FoamDisconnect(this.connection);
			} //do not automatically disconnect
			this.disposed = true;
		}
	}
  #endregion
  
  
  #region Connection Establishment Methods
  public bool startListen(string arg_sInterface, OnConnectDelegate arg_delOnConnect)
  {
    // Passes the fixed values 42 and 4 as the callback argument and the flags; the boxed 42 is
    // what the delegate later receives as its argument.
    return startListen(arg_sInterface, 42, 4, arg_delOnConnect);
  }



  public bool startListen(string arg_sInterface, Object arg_p, int arg_lFlags, OnConnectDelegate arg_delOnConnect)
  {
   // Any earlier listening handle is released first, because connection is overwritten below.
   stopListen();
   try
   {
    // Copies the interface string into unmanaged ANSI memory for the native call; it is freed
    // right after FoamListen returns.
    IntPtr szInterface=Marshal.StringToHGlobalAnsi(arg_sInterface);
    
    if (FOAM_ON_CONNECTReference == null)
		FOAM_ON_CONNECTReference = OnFoamConnect_static;

    CallbackAndArgument oRunningConnectCall = new CallbackAndArgument(arg_delOnConnect, typeof(OnConnectDelegate), arg_p);
    if (OnConnectArguments == null)
     OnConnectArguments = new System.Collections.Generic.Dictionary<IntPtr, CallbackAndArgument>();

    // Registered before FoamListen, so the entry exists whenever the callback looks up this ID.
    OnConnectArguments.Add(oRunningConnectCall.ID, oRunningConnectCall);
    
    // The ID, not the managed argument, crosses into native code as pArg; OnFoamConnect_static
    // uses it to find the entry again.
    this.connection=FoamListen(szInterface, FOAM_ON_CONNECTReference, oRunningConnectCall.ID, arg_lFlags);

    Marshal.FreeHGlobal(szInterface);

    if (IsOk())
    {
     m_Port = FoamGetLocalPort(connection);
     IntPtr szLocalName = FoamGetLocalName(connection);
     // The returned pointer is only read into a managed string here and is not freed by this code.
     ip = Marshal.PtrToStringAnsi(szLocalName);
    }

   }
   catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}

 return IsOk();
}

/// <summary>
/// Succeeds only when FoamDisconnect returns a positive value; otherwise the handle, port and name
/// are kept and false is returned.
/// </summary>
public bool stopListen()
{
 if (IsOk())
 {
  try
  {
    if (FoamDisconnect(this.connection)>0)
    {
     connection=IntPtr.Zero;
     m_Port=0;
     ip=null;
     return  true;
    }
  }
  catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}
 }

 return false;
}

public bool connectToServer(string arg_sDestination)
{
 // Any previous connection is disconnected first, because the new one overwrites connection.
 disconnectFromServer();
 try
 {
     IntPtr szDestination=Marshal.StringToHGlobalAnsi(arg_sDestination);

     // Zero from the native call leaves IsOk false, so the port and name lookups are skipped and
     // false is returned.
     connection=FoamConnect(szDestination);

     Marshal.FreeHGlobal(szDestination);
 
  if (IsOk())
  {
   m_Port = FoamGetLocalPort(connection);
   IntPtr szLocalName = FoamGetLocalName(connection);
   ip = Marshal.PtrToStringAnsi(szLocalName);
  }

 }
 catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}

 return IsOk();
}


/// <summary>
/// The timeout goes to FoamConnectTcpTimeout's to_msec parameter; like the other overload, any held
/// connection is closed first.
/// </summary>
public bool connectToServer(string arg_sDestination, UInt32 arg_uiTimeout)
{
 disconnectFromServer();
 try
 {
     IntPtr szDestination=Marshal.StringToHGlobalAnsi(arg_sDestination);
 
     connection=FoamConnectTcpTimeout(szDestination, arg_uiTimeout);
 
     Marshal.FreeHGlobal(szDestination);

  if (IsOk())
  {
   m_Port = FoamGetLocalPort(connection);
   IntPtr szLocalName = FoamGetLocalName(connection);
   ip = Marshal.PtrToStringAnsi(szLocalName);
  }

 }
 catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}

 return IsOk();
}

/// <summary>
/// Shares the single handle field with stopListen, so either method releases whichever client or
/// listening handle is held.
/// </summary>
public bool disconnectFromServer()
{
 if (IsOk())
 {

  try
   {
    if (FoamDisconnect(this.connection)>0)
    {
     connection=IntPtr.Zero;
     m_Port=0;
     ip=null;
     return true;
    }
   }
  catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}
 }

return false;
}


/// <summary>
/// Only a positive native result counts as success; no handle or an exception gives false.
/// </summary>
public bool clientBreak()
{
  if (IsOk())
  {
    try
    {
      return FoamClientBreak(this.connection) > 0;
    }
  catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}
 }

 return false;
}

#endregion


#region Send and receive data methods

/// <summary>
/// Requires both a live connection and a data unit holding data; any nonzero native result counts
/// as success.
/// </summary>
public bool sendData(ref CsFoamDataUnit arg_roDataUnit)
{
  if (IsOk() && arg_roDataUnit.isData())
  {
   try
   {
   return FoamSend(this.connection, arg_roDataUnit.getDataUnit())!=0;
    //the data unit will be deleted inside this call ! (dont Delete it after)
   }
  catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}
 }
 
 return false;
}

public bool receiveData(CsFoamDataUnit arg_roDataUnit)
{
 if (IsOk())
 {
    // The unit is reset and set to AutoDelete before the handle is attached, so the return value
    // reflects only what this receive attaches.
    arg_roDataUnit.resetObject();
    arg_roDataUnit.AutoDelete = true;
    try
    {
    IntPtr hDU=FoamReceive(this.connection);
    arg_roDataUnit.setDataUnit(hDU);
    }
  catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}

  return arg_roDataUnit.isData();
 }
 else
  return false;
}
#endregion


#region Server events and callbacks

  // create a CsFoamConnection object after an on_connect and return that object
  public virtual CsFoamConnection createConnectionHandler(System.IntPtr arg_hCon)
  {
    // Auto-disconnect is off here, so disposing the returned wrapper leaves the client handle
    // open.
    return new CsFoamConnection(arg_hCon,false);
  }
  /// <summary>
  /// Builds each client wrapper with auto-disconnect on, so disposing or finalizing it closes that
  /// client; the delegate's integer result goes back to the native caller, and 0 is returned when
  /// no dictionary exists or the ID is unknown.
  /// </summary>
  public static int OnFoamConnect_static(ref System.IntPtr arg_sConn, System.IntPtr arg_hCon, System.IntPtr arg_p)
  {
   //create a CsFoamConnection based on the client connection info
   CsFoamConnection oConnection = new CsFoamConnection(arg_hCon,true);

   //convert the connection string and get pArg from the dictionary
   string sConn=System.Runtime.InteropServices.Marshal.PtrToStringAnsi(arg_sConn);
   
   if (OnConnectArguments != null)
   {
    if (OnConnectArguments.ContainsKey(arg_p))
    {
     CallbackAndArgument oRunningConnectCall = OnConnectArguments[arg_p];

     // The stored callback is cast back to OnConnectDelegate, the type it was registered with in
     // startListen.
     return ((OnConnectDelegate)oRunningConnectCall.CallBack)(	sConn, //the client's endpoint
                                    oConnection, //the new object refering to the client connection 
                                    oRunningConnectCall.Argument); // the argument provided by the user when calling start listen
    }
   }
   return 0;
  }
#endregion


  /// <summary>
  /// Like receiveData, but Timeout is passed to the native ulSecs parameter; an empty unit after
  /// the call means nothing arrived or the call failed.
  /// </summary>
  public bool receiveDataTimeout(ref CsFoamDataUnit arg_roDataUnit, uint Timeout)
  {
    if (IsOk())
    {
      arg_roDataUnit.resetObject();
      arg_roDataUnit.AutoDelete = true;
      try
      {
        arg_roDataUnit.setDataUnit(FoamReceiveTimeout(this.connection, Timeout));
      }
      catch (System.Exception e) {if (bDisplayErrors) CsFec.DisplayError(e);}

      return arg_roDataUnit.isData();
    }
    else
     return false;
  }


	/// <summary>
	/// The single validity test used before every native call in this class.
	/// </summary>
	public bool IsOk()
    {
		return connection != IntPtr.Zero;
    }
    
	public System.IntPtr getConnection()
    {
		return connection;
    }
    
    /// <summary>
    /// Allows an instance wherever an IntPtr handle is expected; converting a null reference throws
    /// NullReferenceException.
    /// </summary>
    public static implicit operator IntPtr(CsFoamConnection oConn)
    {
      return oConn.getConnection();
    }

 };//class define
}//namespace
