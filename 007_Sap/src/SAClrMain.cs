using System;
using System.Collections;
using System.Runtime.InteropServices;
using Sap.Data.SQLAnywhere;

namespace Sap
{//namespace Sap
  public sealed class SAClrMain
  {//class SAClrMain
    #region Constructors

    #endregion Constructors

    #region AdoNetCallbacks struct

    // A structure that contains function pointers to the call-back
    // routines used to provide database server ADO.NET functionality.
    //
    // The order of the structure fields must not be changed (and there
    // must not be any padding added to the structure) as the corresponding
    // structure must have exactly the same layout in native code.
    //
    // The UnmanagedType.FunctionPtr cannot be used to define the types of
    // the function pointer fields because they would get the Unicode
    // settings from this class instead of the settings from the delegate
    // types, which causes problems with char * parameters.
    // Instead, 32- or 64-bit integer types are used to hold the function
    // pointers.
    [StructLayoutAttribute(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
    internal struct AdoNetCallbacks {
       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_Init call-back routine.
       private IntPtr ADNCb_Init_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_Fini call-back routine.
       private IntPtr ADNCb_Fini_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_Connect call-back routine.
       private IntPtr ADNCb_Connect_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_ExecuteImmediate call-back routine.
       private IntPtr ADNCb_ExecuteImmediate_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_ExecuteImmediateUsingResultSet call-back routine.
       private IntPtr ADNCb_ExecuteImmediateUsingResultSet_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_AllocateDescriptor call-back routine.
       private IntPtr ADNCb_AllocateDescriptor_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_FreeDescriptor call-back routine.
       private IntPtr ADNCb_FreeDescriptor_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_DescribeParameter call-back routine.
       private IntPtr ADNCb_DescribeParameter_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_DescribeNextResultSet call-back routine.
       private IntPtr ADNCb_DescribeNextResultSet_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_StmtInit call-back routine.
       private IntPtr ADNCb_StmtInit_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_StmtFini call-back routine.
       private IntPtr ADNCb_StmtFini_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_Execute call-back routine.
       private IntPtr ADNCb_Execute_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_ExecuteIntoInt call-back routine.
       private IntPtr ADNCb_ExecuteIntoInt_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_ExecuteQuery call-back routine.
       private IntPtr ADNCb_ExecuteQuery_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_FetchRow call-back routine.
       private IntPtr ADNCb_FetchRow_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_CloseCursor call-back routine.
       private IntPtr ADNCb_CloseCursor_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_Drop call-back routine.
       private IntPtr ADNCb_Drop_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_SetInt call-back routine.
       private IntPtr ADNCb_SetInt_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_GetInt call-back routine.
       private IntPtr ADNCb_GetInt_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_SetString call-back routine.
       private IntPtr ADNCb_SetString_func;

       // A function pointer (as an integer in order to support 64-bit
       // platforms) to the ADNCb_GetString call-back routine.
       private IntPtr ADNCb_GetString_func;

       // constructor
       public AdoNetCallbacks (IntPtr ADNCb_Init_parm, IntPtr ADNCb_Fini_parm,
                               IntPtr ADNCb_Connect_parm,
                               IntPtr ADNCb_ExecuteImmediate_parm,
                               IntPtr ADNCb_ExecuteImmediateUsingResultSet_parm,
                               IntPtr ADNCb_AllocateDescriptor_parm,
                               IntPtr ADNCb_FreeDescriptor_parm,
                               IntPtr ADNCb_DescribeParameter_parm,
                               IntPtr ADNCb_DescribeNextResultSet_parm,
                               IntPtr ADNCb_StmtInit_parm, IntPtr ADNCb_StmtFini_parm,
                               IntPtr ADNCb_Execute_parm,
                               IntPtr ADNCb_ExecuteIntoInt_parm,
                               IntPtr ADNCb_ExecuteQuery_parm, IntPtr ADNCb_FetchRow_parm,
                               IntPtr ADNCb_CloseCursor_parm,
                               IntPtr ADNCb_Drop_parm, IntPtr ADNCb_SetInt_parm,
                               IntPtr ADNCb_GetInt_parm, IntPtr ADNCb_SetString_parm,
                               IntPtr ADNCb_GetString_parm) {

         // Stash away the passed-in values.
         ADNCb_Init_func      = ADNCb_Init_parm;
         ADNCb_Fini_func      = ADNCb_Fini_parm;
         ADNCb_Connect_func   = ADNCb_Connect_parm;

         ADNCb_ExecuteImmediate_func = ADNCb_ExecuteImmediate_parm;
         ADNCb_ExecuteImmediateUsingResultSet_func = ADNCb_ExecuteImmediateUsingResultSet_parm;
         ADNCb_AllocateDescriptor_func = ADNCb_AllocateDescriptor_parm;
         ADNCb_FreeDescriptor_func = ADNCb_FreeDescriptor_parm;
         ADNCb_DescribeParameter_func = ADNCb_DescribeParameter_parm;
         ADNCb_DescribeNextResultSet_func = ADNCb_DescribeNextResultSet_parm;
         ADNCb_StmtInit_func  = ADNCb_StmtInit_parm;
         ADNCb_StmtFini_func  = ADNCb_StmtFini_parm;
         ADNCb_Execute_func   = ADNCb_Execute_parm;
         ADNCb_ExecuteIntoInt_func   = ADNCb_ExecuteIntoInt_parm;
         ADNCb_ExecuteQuery_func = ADNCb_ExecuteQuery_parm;
         ADNCb_FetchRow_func = ADNCb_FetchRow_parm;
         ADNCb_CloseCursor_func = ADNCb_CloseCursor_parm;
         ADNCb_Drop_func      = ADNCb_Drop_parm;
         ADNCb_SetInt_func    = ADNCb_SetInt_parm;
         ADNCb_GetInt_func    = ADNCb_GetInt_parm;
         ADNCb_SetString_func = ADNCb_SetString_parm;
         ADNCb_GetString_func = ADNCb_GetString_parm;
       }
    }

    // The below "[DllImport() ...]" statement allows us to load the dbclrenv
    // library, which is necessary in order to use the functions defined
    // in the EntryPoint.

    // Called by the managedmain function to initialize the environment.
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate IntPtr ADNCb_Init (out string sqlstate);    
    [DllImport(SAClrConsts.c_GlueDll, EntryPoint="SAClrGlue_Start", CharSet=CharSet.Unicode)]
    private static extern unsafe int SAClrGlue_Start(
      string eng, string dbn, string uid, string pwd, IntPtr create, IntPtr free, IntPtr exec,
      IntPtr interrupt, IntPtr setThread, AdoNetCallbacks * cb);
    #endregion AdoNetCallbacks struct


    #region Delegates

    private delegate IntPtr CreateLoaderDelegate(IntPtr parent);
    private delegate int ExecuteDelegate(IntPtr loaderHandle, string methodSig);
    private delegate int FreeLoaderDelegate(IntPtr loaderHandle);
    private delegate int InterruptDelegate(IntPtr loaderHandle);
    private delegate int SetThreadDelegate(IntPtr loaderHandle, IntPtr threadHandle);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate IntPtr ADNCb_StmtInit(
        IntPtr connHandle,
        string stmtText,
        IntPtr desc,
        Int32 numParms,
        out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_StmtFini (IntPtr stmtHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_Fini (IntPtr connHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_Connect (IntPtr connHandle, string eng, string dbn, string uid,
      string pwd, string name, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_ExecuteImmediate(IntPtr connHandle, string stmtText, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_ExecuteImmediateUsingResultSet(IntPtr connHandle, string stmtText, IntPtr rsHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_AllocateDescriptor(IntPtr connHandle, out IntPtr parmsHandle, Int32 numParms, Int32 numParmsUsed, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_FreeDescriptor(IntPtr connHandle, IntPtr parmsHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_DescribeParameter(IntPtr connHandle, IntPtr parmsHandle, Int32 index, Int32 dir, Int32 type, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_DescribeNextResultSet(IntPtr connHandle, out Int32 numCols, out IntPtr types, out IntPtr dataReaderHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_Execute (IntPtr stmtHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_ExecuteIntoInt (IntPtr stmtHandle, out Int32 val, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_ExecuteQuery (IntPtr stmtHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_FetchRow (IntPtr stmtHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_CloseCursor (IntPtr stmtHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_Drop (IntPtr stmtHandle, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_SetInt (IntPtr stmtHandle, Int32 pos, Int32 val, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_GetInt (IntPtr stmtHandle, Int32 pos, out Int32 val, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_SetString (IntPtr stmtHandle, Int32 pos, string val, out string sqlstate);
    [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal unsafe delegate int ADNCb_GetString (IntPtr stmtHandle, Int32 pos, out string val, out string sqlstate);
    #endregion Delegates

    #region Private Fields
    private static CreateLoaderDelegate s_CreateLoader = new CreateLoaderDelegate(CreateLoader);
    private static FreeLoaderDelegate s_FreeLoader = new FreeLoaderDelegate(FreeLoader);
    private static ExecuteDelegate s_Execute = new ExecuteDelegate(Execute);
    private static InterruptDelegate s_Interrupt = new InterruptDelegate(Interrupt);
    private static SetThreadDelegate s_SetThread = new SetThreadDelegate(SetThread);
    private static ADNCb_Init s_Init = new ADNCb_Init(ADNCb_Init_call);
    private static ADNCb_Fini s_Fini = new ADNCb_Fini(ADNCb_Fini_call);
    private static ADNCb_Connect s_Connect = new ADNCb_Connect(ADNCb_Connect_call);
    private static ADNCb_ExecuteImmediate s_ExecuteImmediate = new ADNCb_ExecuteImmediate(ADNCb_ExecuteImmediate_call);
    private static ADNCb_ExecuteImmediateUsingResultSet s_ExecuteImmediateUsingResultSet = new ADNCb_ExecuteImmediateUsingResultSet(ADNCb_ExecuteImmediateUsingResultSet_call);
    private static ADNCb_AllocateDescriptor s_AllocateDescriptor = new ADNCb_AllocateDescriptor(ADNCb_AllocateDescriptor_call);
    private static ADNCb_FreeDescriptor s_FreeDescriptor = new ADNCb_FreeDescriptor(ADNCb_FreeDescriptor_call);
    private static ADNCb_DescribeParameter s_DescribeParameter = new ADNCb_DescribeParameter(ADNCb_DescribeParameter_call);
    private static ADNCb_DescribeNextResultSet s_DescribeNextResultSet = new ADNCb_DescribeNextResultSet(ADNCb_DescribeNextResultSet_call);
    private static ADNCb_StmtInit s_StmtInit = new ADNCb_StmtInit(ADNCb_StmtInit_call);
    private static ADNCb_StmtFini s_StmtFini = new ADNCb_StmtFini(ADNCb_StmtFini_call);
    private static ADNCb_Execute s_ExecuteStmt = new ADNCb_Execute(ADNCb_Execute_call);
    private static ADNCb_ExecuteIntoInt s_ExecuteIntoInt = new ADNCb_ExecuteIntoInt(ADNCb_ExecuteIntoInt_call);
    private static ADNCb_ExecuteQuery s_ExecuteQuery = new ADNCb_ExecuteQuery(ADNCb_ExecuteQuery_call);
    private static ADNCb_FetchRow s_FetchRow = new ADNCb_FetchRow(ADNCb_FetchRow_call);
    private static ADNCb_CloseCursor s_CloseCursor = new ADNCb_CloseCursor(ADNCb_CloseCursor_call);
    private static ADNCb_Drop s_Drop = new ADNCb_Drop(ADNCb_Drop_call);
    private static ADNCb_SetInt s_SetInt = new ADNCb_SetInt(ADNCb_SetInt_call);
    private static ADNCb_GetInt s_GetInt = new ADNCb_GetInt(ADNCb_GetInt_call);
    private static ADNCb_SetString s_SetString = new ADNCb_SetString(ADNCb_SetString_call);
    private static ADNCb_GetString s_GetString = new ADNCb_GetString(ADNCb_GetString_call);
    private static Object lockObject = new Object ();
    private static int s_NextLoaderHandle = 1;
    private static Hashtable s_Loaders = Hashtable.Synchronized(new Hashtable());
    private static int s_NextConnHandle = 1;
    private static Hashtable s_Conns = Hashtable.Synchronized(new Hashtable());
    private static int s_NextStmtHandle = 1;
    private static Hashtable s_Stmts = Hashtable.Synchronized(new Hashtable());
    private static int s_NextParmsHandle = 1;
    private static Hashtable s_Parms = Hashtable.Synchronized(new Hashtable());
    #endregion Private Fields

    #region Internal Methods

    // Given a loader handle, find the SAClrClassLoader object.
    internal static SAClrClassLoader GetLoader(IntPtr loaderHandle) {
      return (SAClrClassLoader)s_Loaders[loaderHandle];
    }

    // Given a connection handle, find the Connection object.
    internal static SAClrConn GetConnection(IntPtr connHandle) {
      return (SAClrConn)s_Conns[connHandle];
    }

    // Given a parms handle, find the DescriptorCollection object.
    internal static DescriptorCollection GetDescriptor(IntPtr parmsHandle) {
      return (DescriptorCollection)s_Parms[parmsHandle];
    }
    #endregion Internal Methods

    #region Main

    // This is the main entry point; it hands all call-back routines to the
    // native library and starts it with the first four entries of 'args[]'.
    public static unsafe int Main(String[] args)
    {
      AdoNetCallbacks adoNetCallbacks = new AdoNetCallbacks (
        Marshal.GetFunctionPointerForDelegate(s_Init),
        Marshal.GetFunctionPointerForDelegate(s_Fini),
        Marshal.GetFunctionPointerForDelegate(s_Connect),
        Marshal.GetFunctionPointerForDelegate(s_ExecuteImmediate),
        Marshal.GetFunctionPointerForDelegate(s_ExecuteImmediateUsingResultSet),
        Marshal.GetFunctionPointerForDelegate(s_AllocateDescriptor),
        Marshal.GetFunctionPointerForDelegate(s_FreeDescriptor),
        Marshal.GetFunctionPointerForDelegate(s_DescribeParameter),
        Marshal.GetFunctionPointerForDelegate(s_DescribeNextResultSet),
        Marshal.GetFunctionPointerForDelegate(s_StmtInit),
        Marshal.GetFunctionPointerForDelegate(s_StmtFini),
        Marshal.GetFunctionPointerForDelegate(s_ExecuteStmt),
        Marshal.GetFunctionPointerForDelegate(s_ExecuteIntoInt),
        Marshal.GetFunctionPointerForDelegate(s_ExecuteQuery),
        Marshal.GetFunctionPointerForDelegate(s_FetchRow),
        Marshal.GetFunctionPointerForDelegate(s_CloseCursor),
        Marshal.GetFunctionPointerForDelegate(s_Drop),
        Marshal.GetFunctionPointerForDelegate(s_SetInt),
        Marshal.GetFunctionPointerForDelegate(s_GetInt),
        Marshal.GetFunctionPointerForDelegate(s_SetString),
        Marshal.GetFunctionPointerForDelegate(s_GetString)
      );
      AdoNetCallbacks * adoNetCallbacksPtr = &adoNetCallbacks;
      int ret = SAClrGlue_Start(
        args[0], args[1], args[2], args[3],
        Marshal.GetFunctionPointerForDelegate(s_CreateLoader),
        Marshal.GetFunctionPointerForDelegate(s_FreeLoader),
        Marshal.GetFunctionPointerForDelegate(s_Execute),
        Marshal.GetFunctionPointerForDelegate(s_Interrupt),
        Marshal.GetFunctionPointerForDelegate(s_SetThread),
        adoNetCallbacksPtr
      );
      return ret;
    }
    #endregion Main

    #region Implementations

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int Execute (IntPtr loaderHandle, string methodSig) {
      return GetLoader(loaderHandle).Execute (methodSig);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int Interrupt (IntPtr loaderHandle) {
      return GetLoader(loaderHandle).Interrupt();
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int SetThread (IntPtr loaderHandle, IntPtr threadHandle) {
      return GetLoader(loaderHandle).SetThread(threadHandle);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static IntPtr CreateLoader(IntPtr sdkHandle) {
      SAClrClassLoader loader = new SAClrClassLoader(sdkHandle);
      IntPtr ret;
      lock(lockObject) {
        ret = (IntPtr) s_NextLoaderHandle++;
        s_Loaders.Add(ret, loader);
      }
      return ret;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int FreeLoader(IntPtr loaderHandle) {
      GetLoader(loaderHandle).Dispose();
      s_Loaders.Remove(loaderHandle);
      return 0;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static IntPtr ADNCb_Init_call(out string sqlstate) {
      // Initialize for a new connection.
      SAClrConn connHandle = new SAClrConn (out sqlstate);
      IntPtr ret;
      lock(lockObject) {
        ret = (IntPtr) s_NextConnHandle++;
        s_Conns.Add(ret, connHandle);
      }
      return ret;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_Fini_call (IntPtr connHandle, out string sqlstate) {
      // Clean up for the termination of a connection.
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      s_Conns.Remove(connHandle);
      return conn.Fini(out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_Connect_call(IntPtr connHandle, string eng,
      string dbn, string uid, string pwd, string name, out string sqlstate) {

      // Connect as specified.
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      return conn.Connect(eng, dbn, uid, pwd, name, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_ExecuteImmediate_call(IntPtr connHandle, string stmtText, out string sqlstate)
    {
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      return conn.ExecuteImmediate(stmtText, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_ExecuteImmediateUsingResultSet_call(IntPtr connHandle, string stmtText, IntPtr rsHandle, out string sqlstate)
    {
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      return conn.ExecuteImmediateUsingResultSet(stmtText, rsHandle, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_AllocateDescriptor_call(IntPtr connHandle, out IntPtr parmsHandle,
      Int32 numParms, Int32 numParmsUsed, out string sqlstate) {
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      DescriptorCollection desc;
      int ret = conn.AllocateDescriptor (out desc, numParms, numParmsUsed, out sqlstate);
      lock(lockObject) {
        parmsHandle = (IntPtr) s_NextParmsHandle++;
        s_Parms.Add(parmsHandle, desc);
      }
      return ret;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_FreeDescriptor_call(IntPtr connHandle, IntPtr parmsHandle, out string sqlstate) {
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      DescriptorCollection desc = (DescriptorCollection) s_Parms[parmsHandle];
      s_Parms.Remove(parmsHandle);
      return conn.FreeDescriptor (desc, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_DescribeParameter_call(IntPtr connHandle, IntPtr parmsHandle,
      Int32 index, Int32 dir, Int32 type, out string sqlstate) {
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      DescriptorCollection desc = (DescriptorCollection) s_Parms[parmsHandle];
      return conn.DescribeParameter (desc, index, dir, type, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_DescribeNextResultSet_call(IntPtr connHandle, out Int32 numCols, out IntPtr types, out IntPtr dataReaderHandle, out string sqlstate) {
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      ManagedColDesc[] descs;
      int ret = conn.DescribeNextResultSet (out numCols, out descs, out dataReaderHandle, out sqlstate);
      // Mono marshals no array out of a call-back: hand the descriptions over as one block.
      types = IntPtr.Zero;
      if (descs != null) {
        int size = Marshal.SizeOf(typeof(ManagedColDesc));
        types = Marshal.AllocCoTaskMem(size * descs.Length);
        for (int i = 0; i < descs.Length; i++)
          Marshal.StructureToPtr(descs[i], types + i * size, false);
      }
      return ret;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static IntPtr ADNCb_StmtInit_call(IntPtr connHandle, string stmtText,
      IntPtr parmsHandle, Int32 numParms, out string sqlstate) {

      // Create a new statement object.
      SAClrConn conn = (SAClrConn) s_Conns[connHandle];
      DescriptorCollection desc = (DescriptorCollection) s_Parms[parmsHandle];
      if (desc.Count != numParms) {
        desc.Count = numParms; 
      }
      SAClrStmt stmt = new SAClrStmt (conn, stmtText, desc, out sqlstate);
      IntPtr ret;
      lock(lockObject) {
        ret = (IntPtr) s_NextStmtHandle++;
        s_Stmts.Add(ret, stmt);
      }
      return ret;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_StmtFini_call(IntPtr stmtHandle, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      s_Stmts.Remove(stmtHandle);
      if (stmt != null)
      {
        return stmt.Fini(out sqlstate);
      }
      sqlstate = "";
      return 0;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_Execute_call(IntPtr stmtHandle, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.Execute (out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_ExecuteIntoInt_call(IntPtr stmtHandle, out Int32 val, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.ExecuteIntoInt (out val, out sqlstate);
    }

    
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_ExecuteQuery_call(IntPtr stmtHandle, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.ExecuteQuery (out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_FetchRow_call(IntPtr stmtHandle, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.FetchRow (out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_CloseCursor_call(IntPtr stmtHandle, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.CloseCursor(out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_Drop_call(IntPtr stmtHandle, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      s_Stmts.Remove(stmtHandle);
      if (stmt != null) {
            return stmt.Drop (out sqlstate);
      }
      sqlstate = "";
      return 0;
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_SetInt_call(IntPtr stmtHandle, Int32 pos,
      Int32 val, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.SetInt (pos, val, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_GetInt_call(IntPtr stmtHandle,
      Int32 pos, out Int32 val, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.GetInt (pos, out val, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_SetString_call(IntPtr stmtHandle, Int32 pos,
      string val, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.SetString (pos, val, out sqlstate);
    }

    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")] 
    private static int ADNCb_GetString_call(IntPtr stmtHandle, Int32 pos,
      out string val, out string sqlstate) {
      SAClrStmt stmt = (SAClrStmt) s_Stmts[stmtHandle];
      return stmt.GetString (pos, out val, out sqlstate);
    }

    #endregion Implementations
  };//class SAClrMain
}//namespace Sap
