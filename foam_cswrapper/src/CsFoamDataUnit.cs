/*
 * Wraps a handle to a native data unit from the "foam" or "foam64" library as a managed object
 * with typed getters and setters addressed by member name and index. Private extern declarations
 * come in pairs, one for each library, and internal static wrappers choose between them through
 * Is64Bit, which measures pointer size once and caches the answer. Most public members copy names
 * and values into unmanaged ANSI or UTF-8 buffers, call a wrapper, free the buffers, and turn a
 * zero native result into false or into the caller's default. Whether the native unit is freed
 * depends on the AutoDelete flag: resetObject, Dispose and the finalizer free it only when the
 * flag is set, and createDataUnit and dupDataUnit set it. Dump and DumpBuf walk members with the
 * first/next element and index enumerators and render them as text, and readData and writeData
 * move a unit to or from a file through CsFoamConnection.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;

namespace foam_cswrapper
{
	public class CsFoamDataUnit : IDisposable
	{
    /// <summary>
    /// Set once Dispose has run, so any later Dispose, including the one the finalizer makes, does
    /// nothing.
    /// </summary>
    private bool disposed = false;
    /// <summary>
    /// Gates every CsFec.DisplayError call in the instance methods. When it is false, exceptions
    /// thrown around native calls are caught and dropped, and only the return value shows that
    /// something failed. The static enumeration helpers report errors whatever this flag holds.
    /// </summary>
    private bool m_bDisplayErrors = false;
    /// <summary>
    /// Ownership flag. When it is true, resetObject, and through it Dispose and the finalizer,
    /// passes m_hData to FoamFreeDataUnit. createDataUnit and dupDataUnit set it. Wrapping an
    /// existing handle leaves it false unless a constructor argument says otherwise.
    /// </summary>
    private bool m_bAutodelete = false;
    /// <summary>
    /// Native handle to the data unit. IntPtr.Zero means the wrapper holds nothing, and isData
    /// tests exactly that. Instance getters and setters check it before they call into the library.
    /// </summary>
    private IntPtr m_hData = IntPtr.Zero;
    /// <summary>
    /// Holds the text of the last DumpBuf or DumpBufLine. When the unit is empty, those methods
    /// return this old value, which is null before the first dump.
    /// </summary>
    private string m_buf;

    #region statics
    #region is64checks
    /// <summary>
    /// Set on first use of Is64Bit, after bIs64Bit. From then on bIs64Bit is returned without a
    /// new check.
    /// </summary>
    private static volatile bool bIs64Initialized = false;
    /// <summary>
    /// Written before the volatile bIs64Initialized is set to true, so a thread that sees the flag
    /// as true also reads the settled value here.
    /// </summary>
    private static bool bIs64Bit = false;
    #endregion
    #region dllimports
    /// <summary>
    /// Each native entry point is declared twice with the same EntryPoint, once against "foam" and
    /// once against "foam64". Only the member of the pair that matches the process pointer size is
    /// called, through the internal wrappers below. P/Invoke loads a library on its first call, so
    /// the other library is never loaded.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamDupDataUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32DupDataUnit(IntPtr hOrig);
    [DllImport("foam64", EntryPoint = "FoamDupDataUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64DupDataUnit(IntPtr hOrig);
    [DllImport("foam", EntryPoint = "FoamCreateDataUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32CreateDataUnit();
    [DllImport("foam64", EntryPoint = "FoamCreateDataUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64CreateDataUnit();
    [DllImport("foam", EntryPoint = "FoamFreeDataUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern void Foam32FreeDataUnit(IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamFreeDataUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern void Foam64FreeDataUnit(IntPtr hData);
    /// <summary>
    /// FoamRead and FoamWrite take a managed Stream object as their first argument, while
    /// FoamReadBuffer takes a pointer to text in unmanaged memory, which createDataUnitFromBuffer
    /// supplies.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamRead", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32Read(Stream pStream);
    [DllImport("foam64", EntryPoint = "FoamRead", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64Read(Stream pStream);
    [DllImport("foam", EntryPoint = "FoamReadBuffer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32ReadBuffer(IntPtr pStream);
    [DllImport("foam64", EntryPoint = "FoamReadBuffer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64ReadBuffer(IntPtr pStream);
    [DllImport("foam", EntryPoint = "FoamWrite", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32Write(Stream pStream, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamWrite", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64Write(Stream pStream, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamRemove", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32Remove(IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamRemove", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64Remove(IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamCreateSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32CreateSubUnit(IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamCreateSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64CreateSubUnit(IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamInsertAsSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32InsertAsSubUnit(IntPtr pName, int nIndex, IntPtr hDest, IntPtr hAdd);
    [DllImport("foam64", EntryPoint = "FoamInsertAsSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64InsertAsSubUnit(IntPtr pName, int nIndex, IntPtr hDest, IntPtr hAdd);
    /// <summary>
    /// Select functions take the result slot by reference, then the name, the index and a list of
    /// unit handles. The params keyword changes only the C# call syntax: the array is marshalled as
    /// a pointer to its first element. Callers in this class end the list with NULLDataUnit.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamSelectBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectBool(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectBool(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectBool(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectBool(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    /// <summary>
    /// Char selects hand back a pointer to text rather than a single character, which is why pDest
    /// is an IntPtr here while the UChar variants use a byte.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamSelectChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectChar(ref IntPtr pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectChar(ref IntPtr pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectUChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectUChar(ref byte pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectUChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectUChar(ref byte pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectChar(ref IntPtr pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectChar(ref IntPtr pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectUChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectUChar(ref byte pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectUChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectUChar(ref byte pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectShort(ref short pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectShort(ref short pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectShort(ref short pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectShort(ref short pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectUShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectUShort(ref ushort pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectUShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectUShort(ref ushort pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectUShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectUShort(ref ushort pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectUShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectUShort(ref ushort pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectLong(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectLong(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectLong(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectLong(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectULong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectULong(ref uint pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectULong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectULong(ref uint pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectULong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectULong(ref uint pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectULong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectULong(ref uint pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectLongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectLongLong(ref long pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectLongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectLongLong(ref long pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectLongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectLongLong(ref long pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectLongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectLongLong(ref long pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectULongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectULongLong(ref ulong pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectULongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectULongLong(ref ulong pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectULongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectULongLong(ref ulong pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectULongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectULongLong(ref ulong pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectFloat(ref float pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectFloat(ref float pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectFloat(ref float pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectFloat(ref float pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectDouble(ref double pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectDouble(ref double pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectDouble(ref double pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectDouble(ref double pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectString(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectString(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamSelectStringCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectStringCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectStringCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectStringCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectString(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectString(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    /// <summary>
    /// The GetStringW variants take a single unit handle instead of a handle list, unlike the
    /// select functions around them.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamGetStringW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32GetStringW(ref IntPtr ppDest, IntPtr pName, int nIndex, IntPtr dataunit);
    [DllImport("foam64", EntryPoint = "FoamGetStringW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64GetStringW(ref IntPtr ppDest, IntPtr pName, int nIndex, IntPtr dataunit);
    [DllImport("foam", EntryPoint = "FoamArraySelectStringCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectStringCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectStringCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectStringCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamGetStringWCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32GetStringWCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, IntPtr dataunit);
    [DllImport("foam64", EntryPoint = "FoamGetStringWCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64GetStringWCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, IntPtr dataunit);
    [DllImport("foam", EntryPoint = "FoamSelectSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32SelectSubUnit(IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamSelectSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64SelectSubUnit(IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam", EntryPoint = "FoamArraySelectSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam32ArraySelectSubUnit(IntPtr pName, int nIndex, params IntPtr[] dataunits);
    [DllImport("foam64", EntryPoint = "FoamArraySelectSubUnit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern IntPtr Foam64ArraySelectSubUnit(IntPtr pName, int nIndex, params IntPtr[] dataunits);
    /// <summary>
    /// Element enumeration: the first call fills pEnum and the member name pointer. Later calls
    /// continue from pEnum alone and return each member's type. The loops in this class stop at
    /// FoamTypeEmptyTerminatorSlash0.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamGetFirstElement", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern FOAM_DATA_TYPE Foam32GetFirstElement(IntPtr hData, ref IntPtr ppMemberName, ref IntPtr pEnum);
    [DllImport("foam64", EntryPoint = "FoamGetFirstElement", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern FOAM_DATA_TYPE Foam64GetFirstElement(IntPtr hData, ref IntPtr ppMemberName, ref IntPtr pEnum);
    [DllImport("foam", EntryPoint = "FoamGetNextElement", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern FOAM_DATA_TYPE Foam32GetNextElement(ref IntPtr ppMemberName, ref IntPtr pEnum);
    [DllImport("foam64", EntryPoint = "FoamGetNextElement", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern FOAM_DATA_TYPE Foam64GetNextElement(ref IntPtr ppMemberName, ref IntPtr pEnum);
    /// <summary>
    /// Index enumeration works the same way over the indices of a single member. The loops in this
    /// class treat a negative result as the end.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamGetFirstIndex", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32GetFirstIndex(IntPtr hData, IntPtr pName, ref IntPtr pEnum);
    [DllImport("foam64", EntryPoint = "FoamGetFirstIndex", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64GetFirstIndex(IntPtr hData, IntPtr pName, ref IntPtr pEnum);
    [DllImport("foam", EntryPoint = "FoamGetNextIndex", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32GetNextIndex(ref IntPtr pEnum);
    [DllImport("foam64", EntryPoint = "FoamGetNextIndex", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64GetNextIndex(ref IntPtr pEnum);
    [DllImport("foam", EntryPoint = "FoamGetElementType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern FOAM_DATA_TYPE Foam32GetElementType(IntPtr hData, IntPtr pName);
    [DllImport("foam64", EntryPoint = "FoamGetElementType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern FOAM_DATA_TYPE Foam64GetElementType(IntPtr hData, IntPtr pName);
    /// <summary>
    /// Without MarshalAs, bool is marshalled as a 4-byte Win32 BOOL. Under CharSet.Ansi, char
    /// becomes a single ANSI byte. Both are the marshaller's defaults for these types.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamSetBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetBool(bool Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetBool(bool Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetChar(char Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetChar(char Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetUChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetUChar(byte Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetUChar", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetUChar(byte Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetShort(short Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetShort(short Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetUShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetUShort(ushort Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetUShort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetUShort(ushort Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetLong(int Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetLong(int Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetULong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetULong(uint Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetULong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetULong(uint Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetLongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetLongLong(long Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetLongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetLongLong(long Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetULongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetULongLong(ulong Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetULongLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetULongLong(ulong Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetFloat(float Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetFloat(float Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetDouble(double Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetDouble(double Src, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetString(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetString(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetStringW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetStringW(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetStringW", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetStringW(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetStringCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetStringCrypt(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetStringCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetStringCrypt(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetStringWCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetStringWCrypt(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetStringWCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetStringWCrypt(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData);
    /// <summary>
    /// SizeParamIndex = 1 names lenSrc as the element count for pSrc. setBin and setBinCrypt always
    /// pass bindata.Length.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamSetBin", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetBin([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] byte[] pSrc, int lenSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetBin", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetBin([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] byte[] pSrc, int lenSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSetBinCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetBinCrypt([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] byte[] pSrc, int lenSrc, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetBinCrypt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetBinCrypt([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] byte[] pSrc, int lenSrc, IntPtr pName, int nIndex, IntPtr hData);
    /// <summary>
    /// The value this returns is what getMemberCount reports as the number of entries of a member.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamPackArray", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32PackArray(IntPtr hData, IntPtr pName);
    [DllImport("foam64", EntryPoint = "FoamPackArray", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64PackArray(IntPtr hData, IntPtr pName);
    /// <summary>
    /// Takes a file path buffer ahead of the member name. setFile and getFile both allocate the
    /// path as ANSI text.
    /// </summary>
    [DllImport("foam", EntryPoint = "FoamSetFileByName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SetFileByName(IntPtr pPath, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam64", EntryPoint = "FoamSetFileByName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SetFileByName(IntPtr pPath, IntPtr pName, int nIndex, IntPtr hData);
    [DllImport("foam", EntryPoint = "FoamSelectFileByName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32SelectFileByName(IntPtr pPath, IntPtr pName, int nIndex, params IntPtr[] pData);
    [DllImport("foam64", EntryPoint = "FoamSelectFileByName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64SelectFileByName(IntPtr pPath, IntPtr pName, int nIndex, params IntPtr[] pData);
    [DllImport("foam", EntryPoint = "FoamArraySelectFileByName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam32ArraySelectFileByName(IntPtr pPath, IntPtr pName, int nIndex, params IntPtr[] pData);
    [DllImport("foam64", EntryPoint = "FoamArraySelectFileByName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] private static extern int Foam64ArraySelectFileByName(IntPtr pPath, IntPtr pName, int nIndex, params IntPtr[] pData);
    #endregion
    /// <summary>
    /// Chooses the library by pointer size: Marshal.SizeOf(IntPtr) is 4 in a 32-bit process and 8
    /// in a 64-bit one. Any other size leaves bIs64Bit false, so "foam" is used. Threads racing on
    /// the first call compute and store the same value.
    /// </summary>
    private static bool Is64Bit
	{
		get
		{
      if (!bIs64Initialized)
      {
        if (Marshal.SizeOf(typeof(IntPtr)) == 4)
        {
          bIs64Bit = false;
        }
        else if (Marshal.SizeOf(typeof(IntPtr)) == 8)
        {
          bIs64Bit = true;
        }
        bIs64Initialized = true;
      }
      return bIs64Bit;
		}
	}

	/// <summary>
	/// Each wrapper from here to the end of the region forwards its arguments unchanged to the
	/// foam64 or foam import chosen by Is64Bit. A signature here has to match both declarations
	/// above.
	/// </summary>
	internal static IntPtr FoamDupDataUnit(IntPtr hOrig)
	{
		if (Is64Bit) return Foam64DupDataUnit(hOrig);
		else return Foam32DupDataUnit(hOrig);
	}

	/// <summary>
	/// Returns the new handle, or zero on failure as tested by createDataUnit. The caller decides
	/// ownership.
	/// </summary>
	internal static IntPtr FoamCreateDataUnit()
	{
		if (Is64Bit) return Foam64CreateDataUnit();
		else return Foam32CreateDataUnit();
	}

	/// <summary>
	/// Frees the native unit. In this class it is reached only from resetObject, and only for owned
	/// handles.
	/// </summary>
	internal static void FoamFreeDataUnit(IntPtr hData)
	{
		if (Is64Bit) Foam64FreeDataUnit(hData);
		else Foam32FreeDataUnit(hData);
	}

	internal static IntPtr FoamRead(Stream pStream)
	{
		if (Is64Bit) return Foam64Read(pStream);
		else return Foam32Read(pStream);
	}

	internal static IntPtr FoamReadBuffer(IntPtr pStream)
	{
		if (Is64Bit) return Foam64ReadBuffer(pStream);
		else return Foam32ReadBuffer(pStream);
	}

	internal static int FoamWrite(Stream pStream, IntPtr hData)
	{
		if (Is64Bit) return Foam64Write(pStream, hData);
		else return Foam32Write(pStream, hData);
	}

	internal static int FoamRemove(IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64Remove(pName, nIndex, hData);
		else return Foam32Remove(pName, nIndex, hData);
	}

	/// <summary>
	/// Used by createSubUnit, which returns the resulting handle without wrapping it.
	/// </summary>
	internal static IntPtr FoamCreateSubUnit(IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64CreateSubUnit(pName, nIndex, hData);
		else return Foam32CreateSubUnit(pName, nIndex, hData);
	}

	/// <summary>
	/// insertElementAsSubUnit stores the handle returned here back into the inserted element's
	/// wrapper.
	/// </summary>
	internal static IntPtr FoamInsertAsSubUnit(IntPtr pName, int nIndex, IntPtr hDest, IntPtr hAdd)
	{
		if (Is64Bit) return Foam64InsertAsSubUnit(pName, nIndex, hDest, hAdd);
		else return Foam32InsertAsSubUnit(pName, nIndex, hDest, hAdd);
	}

	internal static int FoamSelectBool(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64SelectBool(ref pDest, pName, nIndex, dataunits);
		else return Foam32SelectBool(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectBool(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectBool(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectBool(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamSelectChar(ref IntPtr pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64SelectChar(ref pDest, pName, nIndex, dataunits);
		else return Foam32SelectChar(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamSelectUChar(ref byte pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64SelectUChar(ref pDest, pName, nIndex, dataunits);
		else return Foam32SelectUChar(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectChar(ref IntPtr pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectChar(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectChar(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectUChar(ref byte pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectUChar(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectUChar(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectShort(ref short pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectShort(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectShort(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectUShort(ref ushort pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectUShort(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectUShort(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectLong(ref int pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectLong(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectLong(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectULong(ref uint pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectULong(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectULong(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectLongLong(ref long pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectLongLong(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectLongLong(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectULongLong(ref ulong pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectULongLong(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectULongLong(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectFloat(ref float pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectFloat(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectFloat(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectDouble(ref double pDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectDouble(ref pDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectDouble(ref pDest, pName, nIndex, dataunits);
	}

	internal static int FoamArraySelectString(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectString(ref ppDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectString(ref ppDest, pName, nIndex, dataunits);
	}

	internal static int FoamGetStringW(ref IntPtr ppDest, IntPtr pName, int nIndex, IntPtr dataunit)
	{
		if (Is64Bit) return Foam64GetStringW(ref ppDest, pName, nIndex, dataunit);
		else return Foam32GetStringW(ref ppDest, pName, nIndex, dataunit);
	}

	internal static int FoamArraySelectStringCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectStringCrypt(ref ppDest, pName, nIndex, dataunits);
		else return Foam32ArraySelectStringCrypt(ref ppDest, pName, nIndex, dataunits);
	}

	internal static int FoamGetStringWCrypt(ref IntPtr ppDest, IntPtr pName, int nIndex, IntPtr dataunit)
	{
		if (Is64Bit) return Foam64GetStringWCrypt(ref ppDest, pName, nIndex, dataunit);
		else return Foam32GetStringWCrypt(ref ppDest, pName, nIndex, dataunit);
	}

	/// <summary>
	/// Backs every indexed sub unit lookup here: getSubUnit, EnumArray and EnumArrayBuf.
	/// </summary>
	internal static IntPtr FoamArraySelectSubUnit(IntPtr pName, int nIndex, params IntPtr[] dataunits)
	{
		if (Is64Bit) return Foam64ArraySelectSubUnit(pName, nIndex, dataunits);
		else return Foam32ArraySelectSubUnit(pName, nIndex, dataunits);
	}

	/// <summary>
	/// Wrapped by getFirstElement and called directly by the static enumeration helpers with a raw
	/// handle.
	/// </summary>
	internal static FOAM_DATA_TYPE FoamGetFirstElement(IntPtr hData, ref IntPtr ppMemberName, ref IntPtr pEnum)
	{
		if (Is64Bit) return Foam64GetFirstElement(hData, ref ppMemberName, ref pEnum);
		else return Foam32GetFirstElement(hData, ref ppMemberName, ref pEnum);
	}

	internal static FOAM_DATA_TYPE FoamGetNextElement(ref IntPtr ppMemberName, ref IntPtr pEnum)
	{
		if (Is64Bit) return Foam64GetNextElement(ref ppMemberName, ref pEnum);
		else return Foam32GetNextElement(ref ppMemberName, ref pEnum);
	}

	internal static int FoamGetFirstIndex(IntPtr hData, IntPtr pName, ref IntPtr pEnum)
	{
		if (Is64Bit) return Foam64GetFirstIndex(hData, pName, ref pEnum);
		else return Foam32GetFirstIndex(hData, pName, ref pEnum);
	}

	/// <summary>
	/// Takes only the enumeration handle. The unit and member being walked are carried inside it
	/// from FoamGetFirstIndex.
	/// </summary>
	internal static int FoamGetNextIndex(ref IntPtr pEnum)
	{
		if (Is64Bit) return Foam64GetNextIndex(ref pEnum);
		else return Foam32GetNextIndex(ref pEnum);
	}

	internal static FOAM_DATA_TYPE FoamGetElementType(IntPtr hData, IntPtr pName)
	{
		if (Is64Bit) return Foam64GetElementType(hData, pName);
		else return Foam32GetElementType(hData, pName);
	}

	internal static int FoamSetBool(bool Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetBool(Src, pName, nIndex, hData);
		else return Foam32SetBool(Src, pName, nIndex, hData);
	}

	internal static int FoamSetChar(char Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetChar(Src, pName, nIndex, hData);
		else return Foam32SetChar(Src, pName, nIndex, hData);
	}

	internal static int FoamSetUChar(byte Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetUChar(Src, pName, nIndex, hData);
		else return Foam32SetUChar(Src, pName, nIndex, hData);
	}

	internal static int FoamSetShort(short Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetShort(Src, pName, nIndex, hData);
		else return Foam32SetShort(Src, pName, nIndex, hData);
	}

	internal static int FoamSetUShort(ushort Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetUShort(Src, pName, nIndex, hData);
		else return Foam32SetUShort(Src, pName, nIndex, hData);
	}

	internal static int FoamSetLong(int Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetLong(Src, pName, nIndex, hData);
		else return Foam32SetLong(Src, pName, nIndex, hData);
	}

	internal static int FoamSetULong(uint Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetULong(Src, pName, nIndex, hData);
		else return Foam32SetULong(Src, pName, nIndex, hData);
	}

	internal static int FoamSetLongLong(long Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetLongLong(Src, pName, nIndex, hData);
		else return Foam32SetLongLong(Src, pName, nIndex, hData);
	}

	internal static int FoamSetULongLong(ulong Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetULongLong(Src, pName, nIndex, hData);
		else return Foam32SetULongLong(Src, pName, nIndex, hData);
	}

	internal static int FoamSetFloat(float Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetFloat(Src, pName, nIndex, hData);
		else return Foam32SetFloat(Src, pName, nIndex, hData);
	}

	internal static int FoamSetDouble(double Src, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetDouble(Src, pName, nIndex, hData);
		else return Foam32SetDouble(Src, pName, nIndex, hData);
	}

	internal static int FoamSetString(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetString(pSrc, pName, nIndex, hData);
		else return Foam32SetString(pSrc, pName, nIndex, hData);
	}

	internal static int FoamSetStringW(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetStringW(pSrc, pName, nIndex, hData);
		else return Foam32SetStringW(pSrc, pName, nIndex, hData);
	}

	internal static int FoamSetStringCrypt(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetStringCrypt(pSrc, pName, nIndex, hData);
		else return Foam32SetStringCrypt(pSrc, pName, nIndex, hData);
	}

	internal static int FoamSetStringWCrypt(IntPtr pSrc, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetStringWCrypt(pSrc, pName, nIndex, hData);
		else return Foam32SetStringWCrypt(pSrc, pName, nIndex, hData);
	}

	internal static int FoamSetBin(byte[] pSrc, int lenSrc, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetBin(pSrc, lenSrc, pName, nIndex, hData);
		else return Foam32SetBin(pSrc, lenSrc, pName, nIndex, hData);
	}

	internal static int FoamSetBinCrypt(byte[] pSrc, int lenSrc, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetBinCrypt(pSrc, lenSrc, pName, nIndex, hData);
		else return Foam32SetBinCrypt(pSrc, lenSrc, pName, nIndex, hData);
	}

	/// <summary>
	/// getMemberCount reports this call's result as a count.
	/// </summary>
	internal static int FoamPackArray(IntPtr hData, IntPtr pName)
	{
		if (Is64Bit) return Foam64PackArray(hData, pName);
		else return Foam32PackArray(hData, pName);
	}

	internal static int FoamSetFileByName(IntPtr pPath, IntPtr pName, int nIndex, IntPtr hData)
	{
		if (Is64Bit) return Foam64SetFileByName(pPath, pName, nIndex, hData);
		else return Foam32SetFileByName(pPath, pName, nIndex, hData);
	}

	internal static int FoamSelectFileByName(IntPtr pPath, IntPtr pName, int nIndex, params IntPtr[] pData)
	{
		if (Is64Bit) return Foam64SelectFileByName(pPath, pName, nIndex, pData);
		else return Foam32SelectFileByName(pPath, pName, nIndex, pData);
	}

	internal static int FoamArraySelectFileByName(IntPtr pPath, IntPtr pName, int nIndex, params IntPtr[] pData)
	{
		if (Is64Bit) return Foam64ArraySelectFileByName(pPath, pName, nIndex, pData);
		else return Foam32ArraySelectFileByName(pPath, pName, nIndex, pData);
	}
    #endregion

    #region publics
    #region members
    /// <summary>
    /// Shared zero handle. It ends every unit list this class passes to the select calls and is the
    /// "no unit" result of getSubUnit, createSubUnit and createDataUnitFromBuffer. It is a public
    /// mutable static field, so assigning to it changes all of those uses.
    /// </summary>
    public static IntPtr NULLDataUnit = IntPtr.Zero;
		/// <summary>
		/// Start value for the first/next enumerations. Callers copy it into a local and pass that
		/// local by reference so the native side can fill it.
		/// </summary>
		public static IntPtr NULLEnumHandle = IntPtr.Zero;

    public bool DisplayErrors
    {
      get
      {
        return m_bDisplayErrors;
      }
      set
      {
        m_bDisplayErrors = value;
      }
    }

    /// <summary>
    /// Setting this to true makes the wrapper free the current handle on reset or disposal. Setting
    /// it to false leaves the native unit alive for other holders.
    /// </summary>
    public bool AutoDelete
    {
      get
      {
        return m_bAutodelete;
      }
      set
      {
        m_bAutodelete = value;
      }
    }

    /// <summary>
    /// Returns the raw handle without any change of ownership, so the wrapper may still free it
    /// later if AutoDelete is set.
    /// </summary>
    public IntPtr Data
    {
      get
      {
        return m_hData;
      }
    }
    #endregion
    #region operators
    /// <summary>
    /// Lets a wrapper be passed wherever an IntPtr is expected. A null wrapper throws
    /// NullReferenceException because Data is read on it. The conversion hands out the handle
    /// without clearing AutoDelete.
    /// </summary>
    public static implicit operator IntPtr(CsFoamDataUnit oData)
    {
      return oData.Data;
    }
    #endregion
    #region member functions
    /// <summary>
    /// Leaves the wrapper empty and owning nothing.
    /// </summary>
    public CsFoamDataUnit()
		{
			m_bAutodelete = false;
			unsetDataUnit();
		}

    /// <summary>
    /// With true, createDataUnit allocates a native unit and sets AutoDelete, so Dispose frees it.
    /// With false, the wrapper stays empty.
    /// </summary>
    public CsFoamDataUnit(bool arg_bCreateDataUnit)
    {
      m_bAutodelete = false;
      unsetDataUnit();
      if (arg_bCreateDataUnit)
      {
        createDataUnit();
      }
    }

    /// <summary>
    /// createDataUnit sets AutoDelete to true, and the last line then replaces it with the
    /// argument. Passing (true, false) therefore creates a unit that Dispose will not free.
    /// </summary>
    public CsFoamDataUnit(bool arg_bCreateDataUnit, bool arg_bAutoDelete)
    {
      unsetDataUnit();
      if (arg_bCreateDataUnit)
      {
        createDataUnit();
      }
      m_bAutodelete = arg_bAutoDelete;
    }

    /// <summary>
    /// Wraps an existing handle without taking ownership, so disposing this wrapper leaves the
    /// native unit alone.
    /// </summary>
    public CsFoamDataUnit(IntPtr arg_oSrcData)
    {
      m_bAutodelete = false;
      m_hData = arg_oSrcData;
    }

    /// <summary>
    /// Adopts the handle with the ownership given. With true, Dispose frees the unit even if other
    /// wrappers still point at it.
    /// </summary>
    public CsFoamDataUnit(IntPtr arg_oSrcData, bool arg_bAutodelete)
    {
      m_bAutodelete = arg_bAutodelete;
      m_hData = arg_oSrcData;
    }

    /// <summary>
    /// Builds an owned duplicate through dupDataUnit. If the source is empty, this wrapper stays
    /// empty and AutoDelete stays false.
    /// </summary>
    public CsFoamDataUnit(CsFoamDataUnit arg_oSourceDataUnit)
    {
      m_bAutodelete = false;
      unsetDataUnit();
      dupDataUnit(arg_oSourceDataUnit);
    }

    /// <summary>
    /// Routes to the same Dispose, so an owned unit is freed even when the caller never disposes
    /// the wrapper.
    /// </summary>
    ~CsFoamDataUnit()
    {
      Dispose();
    }

    /// <summary>
    /// Frees only when AutoDelete is set. Either way disposed becomes true, so a second call does
    /// nothing, including the later one from the finalizer.
    /// </summary>
    public void Dispose()
    {
      if (!disposed)
      {
        if (m_bAutodelete)
          resetObject();
        disposed = true;
      }
    }

		public bool isData()
		{
			return m_hData != IntPtr.Zero;
		}

		/// <summary>
		/// Static overload for raw handles, used by the enumeration helpers and
		/// insertElementAsSubUnit on values that are not wrapped.
		/// </summary>
		public static bool isData(IntPtr arg_hData)
		{
			return arg_hData != IntPtr.Zero;
    }

    /// <summary>
    /// Tells whether a member has an entry at a given index by walking the member's index
    /// enumeration until it meets that index. The bracket form is parsed only when arg_iIndex is
    /// -1. For example, ("items[2]", -1) looks for index 2 of "items", while ("items[2]") with the
    /// default 0 looks for index 0.
    /// </summary>
    public bool isElementSet(string arg_sMemberName, int arg_iIndex = 0)
    {
      int iFuzzyIndex = arg_iIndex;
      string sCorrectMemberName;

      // getCorrectMemberName returns null for an empty name or a malformed bracket form, and the
      // method then answers false. Non-numeric bracket text throws a FormatException from
      // Convert.ToInt32 that is not caught here.
      if ((sCorrectMemberName = getCorrectMemberName(arg_sMemberName, arg_iIndex, ref iFuzzyIndex)) != null)
      {
        // Reached with -1 only when the caller passed -1 and the name had no brackets. Index 0 is
        // then checked.
        if (iFuzzyIndex == -1)
          iFuzzyIndex = 0;

        IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
        // The corrected name keeps the trailing "\0" that getCorrectMemberName adds when it strips
        // brackets, and it is marshalled as it stands.
        int iIndex = getFirstIndex(sCorrectMemberName, ref hEnum);
        // Stops either at the wanted index or at -1, which getFirstIndex and getNextIndex return
        // at the end, with no data, or after an exception.
        while ((iIndex != -1) && (iIndex != iFuzzyIndex))
        {
          iIndex = getNextIndex(sCorrectMemberName, ref hEnum);
        }

        // After the end marker, iIndex is -1 while iFuzzyIndex is never below 0 here, so a missing
        // index gives false.
        return iIndex == iFuzzyIndex;
      }

      return false;
    }

    /// <summary>
    /// Writes the unit to the console inside "(" and ")" lines, starting members at indent 1, which
    /// is four spaces. An empty wrapper prints nothing.
    /// </summary>
    public void Dump()
    {
      if (isData())
      {
        Console.WriteLine("(\n");
        EnumDataUnit(m_hData, 1);
        Console.WriteLine(")\n");
      }
    }

    /// <summary>
    /// Builds the same layout as text. For a unit holding only LONG count = 3, it returns "(\r\n
    /// LONG count: 3 ; " plus Environment.NewLine and ")\r\n". An empty wrapper returns the
    /// previous m_buf unchanged.
    /// </summary>
    public string DumpBuf()
    {
      if (isData())
      {
        m_buf = "(\r\n";
        EnumDataUnitBuf(ref m_buf, m_hData, 1);
        m_buf += ")\r\n";
      }

      return m_buf;
    }

    /// <summary>
    /// Single-line form: indent -1 makes each member start with one space and leaves out newlines.
    /// For the same unit it gives "(  LONG count: 3 ;  )".
    /// </summary>
    public string DumpBufLine()
    {
      if (isData())
      {
        m_buf = "( ";
        EnumDataUnitBuf(ref m_buf, m_hData, -1);
        m_buf += " )";
      }

      return m_buf;
    }
		#endregion
		#region statics
		/// <summary>
		/// Prints one member to the console as its type label, its name and then every indexed
		/// value separated by spaces, ending with ";". Struct entries are printed recursively
		/// through EnumDataUnit.
		/// </summary>
		internal static void EnumArray(IntPtr arg_hData, string arg_sName, FOAM_DATA_TYPE arg_Type, int arg_iIndent)
		{
      IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
			IntPtr hData;
			string sTypeName;
			int i, iIndex;

			int iBuf = 0;
			string sBuf = null;
			short wBuf = 0;
			ushort uwBuf = 0;
			int lBuf = 0;
			uint ulBuf = 0;
			long llBuf = 0;
			ulong ullBuf = 0;
			double dBuf = 0;
			float fBuf = 0;
			byte cBuf = 0;
			IntPtr hBuf = IntPtr.Zero;
			// The name buffer is allocated before the try and freed after the catch, so it is
			// released both on success and after a caught exception.
			IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);

			// This table has no FoamTypeDataUnit case, unlike the one in EnumArrayBuf. On the
			// console that type is labelled "?????", while its entries still go through the struct
			// branch below.
			switch (arg_Type)
			{
				case FOAM_DATA_TYPE.FoamTypeBool:	sTypeName = "BOOL";	break;
				case FOAM_DATA_TYPE.FoamTypeChar:	sTypeName = "CHAR";	break;
				case FOAM_DATA_TYPE.FoamTypeUChar:	sTypeName = "UCHAR";	break;
				case FOAM_DATA_TYPE.FoamTypeShort:	sTypeName = "SHORT";	break;
				case FOAM_DATA_TYPE.FoamTypeUShort:	sTypeName = "USHORT";	break;
				case FOAM_DATA_TYPE.FoamTypeLong:	sTypeName = "LONG";	break;
				case FOAM_DATA_TYPE.FoamTypeULong:	sTypeName = "ULONG";	break;
				case FOAM_DATA_TYPE.FoamTypeLongLong:	sTypeName = "LONGLONG";	break;
				case FOAM_DATA_TYPE.FoamTypeULongLong:	sTypeName = "ULONGLONG";	break;
				case FOAM_DATA_TYPE.FoamTypeFloat:	sTypeName = "FLOAT";	break;
				case FOAM_DATA_TYPE.FoamTypeDouble:	sTypeName = "DOUBLE";	break;
				case FOAM_DATA_TYPE.FoamTypeString:	sTypeName = "STRING";	break;
				case FOAM_DATA_TYPE.FoamTypeStringCrypt:	sTypeName = "STRINGCRYPT";	break;
				case FOAM_DATA_TYPE.FoamTypeFile:	sTypeName = "FILE";	break;
				case FOAM_DATA_TYPE.FoamTypeBin:	sTypeName = "BINARY";	break;
				case FOAM_DATA_TYPE.FoamTypeStruct:	sTypeName = "STRUCT";	break;
				default:	sTypeName = "?????";	break;
			}

			// Leading indent is arg_iIndent * 4 spaces; for example, 2 gives eight. A negative
			// indent gives a single space.
			if (arg_iIndent >= 0)
			{
				for (i = 0; i < (arg_iIndent * 4); i++) Console.Write(' ');
			}
			else
			{
				Console.Write(' ');
			}

			Console.Write("{0} {1}: ", sTypeName, arg_sName);

			try
			{
				// Walks this member's indices until a negative index. Each value is selected from
				// arg_hData alone, with the list closed by NULLDataUnit.
				iIndex = CsFoamDataUnit.FoamGetFirstIndex(arg_hData, hName, ref hEnum);
				while (iIndex >= 0)
				{
					switch (arg_Type)
					{
						case FOAM_DATA_TYPE.FoamTypeBool:
							// iBuf is an int, so a bool prints as its decimal value. A value is
							// printed only when the select returns a positive count, and a failed
							// index leaves no gap marker.
							if (CsFoamDataUnit.FoamArraySelectBool(ref iBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(iBuf.ToString().ToUpper() + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeChar:
							// The select fills a text pointer, which is read as ANSI text up to
							// its terminator.
							if (CsFoamDataUnit.FoamArraySelectChar(ref hBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sBuf = Marshal.PtrToStringAnsi(hBuf);
								Console.Write(sBuf + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeUChar:
							if (CsFoamDataUnit.FoamArraySelectUChar(ref cBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sBuf = cBuf.ToString();
								Console.Write(sBuf + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeShort:
							if (CsFoamDataUnit.FoamArraySelectShort(ref wBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(wBuf.ToString() + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeUShort:
							if (CsFoamDataUnit.FoamArraySelectUShort(ref uwBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(uwBuf.ToString() + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeLong:
							if (CsFoamDataUnit.FoamArraySelectLong(ref lBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(lBuf.ToString() + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeULong:
							if (CsFoamDataUnit.FoamArraySelectULong(ref ulBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(ulBuf.ToString() + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeLongLong:
							if (CsFoamDataUnit.FoamArraySelectLongLong(ref llBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(llBuf.ToString() + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeULongLong:
							if (CsFoamDataUnit.FoamArraySelectULongLong(ref ullBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(ullBuf.ToString() + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeFloat:
							// Float and double use the current culture's number format through
							// ToString and string concatenation.
							if (CsFoamDataUnit.FoamArraySelectFloat(ref fBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(fBuf + " ");
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeDouble:
							if (CsFoamDataUnit.FoamArraySelectDouble(ref dBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								Console.Write(dBuf.ToString() + " ");
							}
							break;
		
						case FOAM_DATA_TYPE.FoamTypeString:
							if (CsFoamDataUnit.FoamArraySelectString(ref hBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sBuf = Marshal.PtrToStringAnsi(hBuf);
								Console.Write("\"{0}\" ", sBuf);
							}
							break;
		
						case FOAM_DATA_TYPE.FoamTypeStringCrypt:
							if (CsFoamDataUnit.FoamArraySelectStringCrypt(ref hBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sBuf = Marshal.PtrToStringAnsi(hBuf);
								Console.Write("\"{0}\" ", sBuf);
							}
							break;

						// File and binary members print their label and name, then ";" with no
						// values.
						case FOAM_DATA_TYPE.FoamTypeFile:
						case FOAM_DATA_TYPE.FoamTypeBin:
							break;

						case FOAM_DATA_TYPE.FoamTypeStruct:
            case FOAM_DATA_TYPE.FoamTypeDataUnit:
							// The first index puts "( " on the label line. Later indices start
							// with a fresh indent, because the previous entry's ")" ended with a
							// newline.
							if (iIndex > 0)
              {
								if (arg_iIndent >= 0)
								{
									for (i = 0; i < (arg_iIndent * 4); i++) Console.Write(' ');
								}
								else
								{
									Console.Write(' ');
								}
              }

              Console.Write("( ");
              // The sub unit is looked up by name and index in arg_hData and printed one level
              // deeper. A zero handle gives an empty pair of parentheses.
              hData = CsFoamDataUnit.FoamArraySelectSubUnit(hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit });
              if (isData(hData))
							{
								EnumDataUnit(hData, arg_iIndent + 1);
							}

							// The closing parenthesis is indented one level deeper than the label
							// (indent * 4 + 4 spaces), lining up with the nested members.
							if (arg_iIndent >= 0)
							{
								for (i = 0; i < (arg_iIndent * 4) + 4; i++) Console.Write(' ');
							}
							else
							{
								Console.Write(' ');
							}

							Console.WriteLine(')');
							break;
					}

					// The advance happens after the value is printed, even when the select for
					// that index failed, so one bad index does not stop the walk.
					iIndex = CsFoamDataUnit.FoamGetNextIndex(ref hEnum);
				}

				// Each member line ends with ";" and a newline, even if no value could be printed.
				Console.WriteLine(';');
			}
			catch (Exception e)
			{
				// Errors are reported whatever DisplayErrors holds on any instance, since this
				// helper is static.
				CsFec.DisplayError(e);
			}

			Marshal.FreeHGlobal(hName);
		}

		/// <summary>
		/// Same walk and labels as EnumArray, but appends to a StringBuilder seeded with arg_sBuf
		/// and writes the result back at the end, so each call extends the caller's text. A
		/// negative indent keeps all output on one line.
		/// </summary>
		internal static void EnumArrayBuf(ref string arg_sBuf, IntPtr arg_hData, string arg_sName, FOAM_DATA_TYPE arg_Type, int arg_iIndent)
		{
      IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
			IntPtr hData;
			string sTypeName;
			int i, iIndex;

			int iBuf = 0;
			string sBuf = null;
			short wBuf = 0;
			ushort uwBuf = 0;
			int lBuf = 0;
			uint ulBuf = 0;
			long llBuf = 0;
			ulong ullBuf = 0;
			double dBuf = 0;
			float fBuf = 0;
			byte cBuf = 0;
			IntPtr hBuf = IntPtr.Zero;
			IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
      // Seeding with arg_sBuf carries over all text from earlier members and the opening
      // parenthesis written by DumpBuf.
      StringBuilder sb = new StringBuilder(arg_sBuf);

			switch (arg_Type)
			{
				case FOAM_DATA_TYPE.FoamTypeBool:	sTypeName = "BOOL";	break;
				case FOAM_DATA_TYPE.FoamTypeChar:	sTypeName = "CHAR";	break;
				case FOAM_DATA_TYPE.FoamTypeUChar:	sTypeName = "UCHAR";	break;
				case FOAM_DATA_TYPE.FoamTypeShort:	sTypeName = "SHORT";	break;
				case FOAM_DATA_TYPE.FoamTypeUShort:	sTypeName = "USHORT";	break;
				case FOAM_DATA_TYPE.FoamTypeLong:	sTypeName = "LONG";	break;
				case FOAM_DATA_TYPE.FoamTypeULong:	sTypeName = "ULONG";	break;
				case FOAM_DATA_TYPE.FoamTypeLongLong:	sTypeName = "LONGLONG";	break;
				case FOAM_DATA_TYPE.FoamTypeULongLong:	sTypeName = "ULONGLONG";	break;
				case FOAM_DATA_TYPE.FoamTypeFloat:	sTypeName = "FLOAT";	break;
				case FOAM_DATA_TYPE.FoamTypeDouble:	sTypeName = "DOUBLE";	break;
				case FOAM_DATA_TYPE.FoamTypeString:	sTypeName = "STRING";	break;
				case FOAM_DATA_TYPE.FoamTypeStringCrypt:	sTypeName = "STRINGCRYPT";	break;
				case FOAM_DATA_TYPE.FoamTypeFile:	sTypeName = "FILE";	break;
				case FOAM_DATA_TYPE.FoamTypeBin:	sTypeName = "BINARY";	break;
				case FOAM_DATA_TYPE.FoamTypeStruct:	sTypeName = "STRUCT";	break;
        // Unlike the console variant, DataUnit entries get their own "DATAUNIT" label here.
        case FOAM_DATA_TYPE.FoamTypeDataUnit:	sTypeName = "DATAUNIT"; break;
        default: sTypeName = "?????"; break;
			}

			if (arg_iIndent >= 0)
			{
				for (i = 0; i < (arg_iIndent * 4); i++) sb.Append(" ");
			}
			else
			{
				sb.Append(" ");
			}

			sb.AppendFormat("{0} {1}: ", sTypeName, arg_sName);

			try
			{
				iIndex = CsFoamDataUnit.FoamGetFirstIndex(arg_hData, hName, ref hEnum);
				while (iIndex >= 0)
				{
					switch (arg_Type)
					{
						case FOAM_DATA_TYPE.FoamTypeBool:
							// Appends the int value as decimal text, as in the console variant.
							// Only positive select results add a value.
							if (CsFoamDataUnit.FoamArraySelectBool(ref iBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sb.AppendFormat("{0} ", iBuf.ToString().ToUpper());
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeChar:
							if (CsFoamDataUnit.FoamArraySelectChar(ref hBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sBuf = Marshal.PtrToStringAnsi(hBuf);
								sb.AppendFormat("{0} ", sBuf);
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeUChar:
							if (CsFoamDataUnit.FoamArraySelectUChar(ref cBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sBuf = cBuf.ToString();
								sb.AppendFormat("{0} ", sBuf);
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeShort:
							if (CsFoamDataUnit.FoamArraySelectShort(ref wBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", wBuf);
              }
							break;

						case FOAM_DATA_TYPE.FoamTypeUShort:
							if (CsFoamDataUnit.FoamArraySelectUShort(ref uwBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", uwBuf);
              }
							break;

						case FOAM_DATA_TYPE.FoamTypeLong:
							if (CsFoamDataUnit.FoamArraySelectLong(ref lBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", lBuf);
              }
							break;

						case FOAM_DATA_TYPE.FoamTypeULong:
							if (CsFoamDataUnit.FoamArraySelectULong(ref ulBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", ulBuf);
              }
							break;

						case FOAM_DATA_TYPE.FoamTypeLongLong:
							if (CsFoamDataUnit.FoamArraySelectLongLong(ref llBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", llBuf);
              }
							break;

            case FOAM_DATA_TYPE.FoamTypeULongLong:
							if (CsFoamDataUnit.FoamArraySelectULongLong(ref ullBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", ullBuf);
              }
							break;

						case FOAM_DATA_TYPE.FoamTypeFloat:
							if (CsFoamDataUnit.FoamArraySelectFloat(ref fBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", fBuf);
              }
							break;

						case FOAM_DATA_TYPE.FoamTypeDouble:
							if (CsFoamDataUnit.FoamArraySelectDouble(ref dBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
                sb.AppendFormat("{0} ", dBuf);
              }
							break;
		
						case FOAM_DATA_TYPE.FoamTypeString:
							if (CsFoamDataUnit.FoamArraySelectString(ref hBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sBuf = Marshal.PtrToStringAnsi(hBuf);
								sb.AppendFormat("\"{0}\" ", sBuf);
							}
							break;
		
						case FOAM_DATA_TYPE.FoamTypeStringCrypt:
							if (CsFoamDataUnit.FoamArraySelectStringCrypt(ref hBuf, hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit }) > 0)
							{
								sBuf = Marshal.PtrToStringAnsi(hBuf);
								sb.AppendFormat("\"{0}\" ", sBuf);
							}
							break;

						case FOAM_DATA_TYPE.FoamTypeFile:
						case FOAM_DATA_TYPE.FoamTypeBin:
							break;

						case FOAM_DATA_TYPE.FoamTypeStruct:
						case FOAM_DATA_TYPE.FoamTypeDataUnit:
              // In multi-line mode every struct entry, the first included, starts on a new line at
              // the member's indent. In single-line mode it is set off by one space.
              if (arg_iIndent >= 0)
              {
                sb.AppendLine();
                for (i = 0; i < (arg_iIndent * 4); i++) sb.Append(" ");
              }
              else
              {
                sb.Append(" ");
              }

              sb.Append("( ");

              // The newline after "( " puts the nested members on their own lines. Single-line
              // output keeps them inline.
              if (arg_iIndent >= 0)
              {
                sb.AppendLine();
              }

              // The nested text is built in a separate empty buffer and appended afterwards, so
              // the recursive call never sees this member's partial text.
              hData = CsFoamDataUnit.FoamArraySelectSubUnit(hName, iIndex, new IntPtr[2] { arg_hData, NULLDataUnit });
              if (isData(hData))
              {
                string sSubBuf = string.Empty;
                // A negative indent stays -1 in the nested call so single-line output stays on one
                // line. Otherwise nested members go one level deeper, for example from 1 (four
                // spaces) to 2 (eight spaces).
                EnumDataUnitBuf(ref sSubBuf, hData, (arg_iIndent < 0 ? -1 : arg_iIndent + 1));
                sb.Append(sSubBuf);
              }

              // Here ")" lines up with the member's own indent, while the console variant indents
              // it one level further.
              if (arg_iIndent >= 0)
              {
                for (i = 0; i < (arg_iIndent * 4); i++) sb.Append(" ");
              }
              else
              {
                sb.Append(" ");
              }

              sb.Append(")");
							break;
					}

					iIndex = CsFoamDataUnit.FoamGetNextIndex(ref hEnum);
				}

				// Every member ends with "; ", followed by a newline only in multi-line mode.
				sb.Append("; ");
				if (arg_iIndent >= 0)
				{
					sb.AppendLine();
				}
			}
			catch (Exception e)
			{
				// After a caught exception, the text built so far, including the partial member
				// line, is still written back below.
				CsFec.DisplayError(e);
			}

			Marshal.FreeHGlobal(hName);
      arg_sBuf = sb.ToString();
    }

		/// <summary>
		/// Walks every member of arg_hData in enumeration order and passes each name and type to
		/// EnumArray. Sub units are covered by the recursion through EnumArray's struct branch.
		/// </summary>
		public static void EnumDataUnit(IntPtr arg_hData, int arg_iIndent)
		{
      IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
			IntPtr hName = IntPtr.Zero;
			FOAM_DATA_TYPE Type;

			try
			{
				Type = CsFoamDataUnit.FoamGetFirstElement(arg_hData, ref hName, ref hEnum);
				// The walk ends only at FoamTypeEmptyTerminatorSlash0. Any other value, including
				// one with no label, is passed on to EnumArray.
				while (Type != FOAM_DATA_TYPE.FoamTypeEmptyTerminatorSlash0)
				{
					// The name pointer filled by the enumerator is read as ANSI text before the
					// next call reuses hName.
					string sMemberName = Marshal.PtrToStringAnsi(hName);
					EnumArray(arg_hData, sMemberName, Type, arg_iIndent);

					Type = CsFoamDataUnit.FoamGetNextElement(ref hName, ref hEnum);
				}
			}
			catch (Exception e)
			{
				CsFec.DisplayError(e);
			}
		}

		/// <summary>
		/// Text-building counterpart of EnumDataUnit. Each member's text is appended to arg_sBuf by
		/// EnumArrayBuf, in enumeration order.
		/// </summary>
		public static void EnumDataUnitBuf(ref string arg_sBuf, IntPtr arg_hData, int arg_iIndent)
		{
      IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
			IntPtr hName = IntPtr.Zero;
			FOAM_DATA_TYPE Type;

			try
			{
				Type = CsFoamDataUnit.FoamGetFirstElement(arg_hData, ref hName, ref hEnum);
				while (Type != FOAM_DATA_TYPE.FoamTypeEmptyTerminatorSlash0)
				{
					string sMemberName = Marshal.PtrToStringAnsi(hName);
					EnumArrayBuf(ref arg_sBuf, arg_hData, sMemberName, Type, arg_iIndent);

					Type = CsFoamDataUnit.FoamGetNextElement(ref hName, ref hEnum);
				}
			}
			catch
      {
				// On an exception the whole accumulated text is replaced by
				// CsFec.GetErrorString(), not appended to, so a caller's opening parenthesis is
				// lost too.
				arg_sBuf = CsFec.GetErrorString();
			}
    }
		#endregion

    /// <summary>
    /// Same value as the Data property.
    /// </summary>
    public IntPtr	getDataUnit()
		{
			return m_hData;
    }

    /// <summary>
    /// Shorthand for index 0.
    /// </summary>
    public bool getSubUnit(string arg_sName, ref CsFoamDataUnit arg_roTargetDataUnit)
    {
      return getSubUnit(arg_sName, 0, ref arg_roTargetDataUnit);
    }

    /// <summary>
    /// Points the caller's wrapper at the sub unit found by name and index. It returns true only
    /// for a non-zero handle. When this wrapper is empty, the target is left untouched and the
    /// result is false.
    /// </summary>
    public bool getSubUnit(string arg_sName, int arg_iIndex, ref CsFoamDataUnit arg_roTargetDataUnit)
    {
      IntPtr hName;
      if (isData())
      {
        try
        {
          hName = Marshal.StringToHGlobalAnsi(arg_sName);
          // setDataUnit first runs resetObject on the target, which frees the target's previous
          // unit if the target owned it. The new handle is then stored even when it is zero.
          arg_roTargetDataUnit.setDataUnit(FoamArraySelectSubUnit(hName, arg_iIndex, m_hData, NULLDataUnit));
          Marshal.FreeHGlobal(hName);
          if (arg_roTargetDataUnit.isData())
          {
            // Cleared so that disposing the target never passes the sub unit's handle to
            // FoamFreeDataUnit.
            arg_roTargetDataUnit.AutoDelete = false;
            return true;
          }
          else return false;
        }
        catch (Exception e)
        {
          if (DisplayErrors) CsFec.DisplayError(e);
        }
      }
      return false;
    }

    /// <summary>
    /// Raw-handle overload. It returns the select result or NULLDataUnit, with no wrapper and no
    /// ownership change.
    /// </summary>
    public IntPtr getSubUnit(string arg_sName, int arg_iIndex = 0)
    {
      IntPtr hName, hSubUnit;
      if (isData())
      {
        try
        {
          hName = Marshal.StringToHGlobalAnsi(arg_sName);
          hSubUnit = FoamArraySelectSubUnit(hName, arg_iIndex, m_hData, NULLDataUnit);
          Marshal.FreeHGlobal(hName);
          return hSubUnit;
        }
        catch (Exception e)
        {
          if (DisplayErrors) CsFec.DisplayError(e);
        }
      }
      return NULLDataUnit;
    }

		/// <summary>
		/// Getter pattern shared by the scalar and string getters. An empty wrapper returns the
		/// default and leaves arg_piErrStore untouched. Otherwise the store receives the native
		/// result, and 0 there gives the default. If the native call throws, the store keeps the
		/// caller's incoming value, and that value decides between the default and the
		/// zero-initialized local.
		/// </summary>
		public bool getBool(string arg_sName, bool arg_bDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_bDefault;

			int bValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				// The native side writes an int into bValue. Any non-zero value reads as true
				// below.
				arg_piErrStore = FoamArraySelectBool(ref bValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_bDefault;
			else return bValue != 0;
		}

		public char getChar(string arg_sName, char arg_cDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_cDefault;

			IntPtr cValue = IntPtr.Zero,
				hName;
			string sValue;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				// cValue receives a pointer to text, not a character. The first character is taken
				// below.
				arg_piErrStore = FoamArraySelectChar(ref cValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_cDefault;
			else
			{
				sValue = Marshal.PtrToStringAnsi(cValue);
				// Only the first character of the returned text is used, and an empty text is the
				// NUL character. A null pointer gives the default.
				if (sValue != null) return sValue.Length > 0 ? sValue.ToCharArray()[0] : '\0';
				else return arg_cDefault;
			}
		}

		public byte getUChar(string arg_sName, byte arg_cDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_cDefault;

			byte cValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				// Reads the raw byte with no sign or character conversion.
				arg_piErrStore = FoamArraySelectUChar(ref cValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_cDefault;
			else return cValue;
		}

		public short getShort(string arg_sName, short arg_wDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_wDefault;

			short wValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectShort(ref wValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_wDefault;
			else return wValue;
		}

		public ushort getUShort(string arg_sName, ushort arg_wDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_wDefault;

			ushort wValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectUShort(ref wValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_wDefault;
			else return wValue;
		}

		/// <summary>
		/// LONG maps to a 32-bit int here and in setLong, and LONGLONG maps to a 64-bit long.
		/// </summary>
		public int getLong(string arg_sName, int arg_lDefault, ref int arg_piErrStore, int arg_iIndex = 0)
    {
			if (!isData()) return arg_lDefault;

			int lValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectLong(ref lValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_lDefault;
			else return lValue;
    }

		public uint getULong(string arg_sName, uint arg_lDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_lDefault;

			uint lValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectULong(ref lValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_lDefault;
			else return lValue;
		}

		public long getLongLong(string arg_sName, long arg_llDefault, ref int arg_piErrStore, int arg_iIndex = 0)
    {
			if (!isData()) return arg_llDefault;

			long llValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectLongLong(ref llValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_llDefault;
			else return llValue;
    }

		public ulong getULongLong(string arg_sName, ulong arg_llDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_llDefault;

			ulong llValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectULongLong(ref llValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_llDefault;
			else return llValue;
		}

		public float getFloat(string arg_sName, float arg_fDefault, ref int arg_piErrStore, int arg_iIndex = 0)
    {
			if (!isData()) return arg_fDefault;

			float fValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectFloat(ref fValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_fDefault;
			else return fValue;
    }

		public double getDouble(string arg_sName, double arg_dDefault, ref int arg_piErrStore, int arg_iIndex = 0)
    {
			if (!isData()) return arg_dDefault;

			double dValue = 0;
			IntPtr hName;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectDouble(ref dValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_dDefault;
			else return dValue;
    }

		/// <summary>
		/// The text is read as ANSI up to its terminator. A non-zero result with a zero pointer
		/// gives null, because PtrToStringAnsi returns null for IntPtr.Zero.
		/// </summary>
		public string getString(string arg_sName, string arg_sDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_sDefault;

      IntPtr hValue = IntPtr.Zero,
				hName;
			string sValue;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectString(ref hValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_sDefault;
			else
			{
				sValue = Marshal.PtrToStringAnsi(hValue);
				return sValue;
			}
		}

		/// <summary>
		/// Counts bytes up to the first zero byte, copies that many, and decodes them as UTF-8. For
		/// example, C3 A9 00 gives len 2 and the one-character string "é". Bytes after an embedded
		/// zero are never read.
		/// </summary>
		private static string Utf8Ptr2String(IntPtr ptr)
		{
			int len = 0;
			while (Marshal.ReadByte(ptr, len) != 0) len++;
			byte[] bytes = new byte[len];
			Marshal.Copy(ptr, bytes, 0, len);
			string result = Encoding.UTF8.GetString(bytes);
			return result;
		}

		/// <summary>
		/// Uses the same native select as getString but decodes the bytes as UTF-8 instead of ANSI.
		/// This matches setStringW, which stores UTF-8 bytes through FoamSetString.
		/// </summary>
		public string getStringW(string arg_sName, string arg_sDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_sDefault;

			IntPtr hValue = IntPtr.Zero,
				hName;
			string sValue;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectString(ref hValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) 
			{
				return arg_sDefault;
			}
			else
			{
				sValue = Utf8Ptr2String(hValue);
				return sValue;
			}
		}

		/// <summary>
		/// Reads indices 0, 1, 2 and so on until a select returns 0, so collection stops at the
		/// first index that fails. arg_piErrStore ends with the last non-zero result, or 0 when
		/// nothing was read. If no index succeeds, the default is returned. An exception caught
		/// inside returns null rather than the default.
		/// </summary>
		public string[] getStringArray(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
    {
      if (!isData()) return arg_sDefault;

      string[] values = null;

      try
      {
				int iIndex = 0;
				ArrayList oStrings = new ArrayList();
        IntPtr hValue = IntPtr.Zero,
				hName;
				string sValue;

				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				int stringLength = 0;
				arg_piErrStore = 0;
				// hValue is cleared before each read, so every iteration takes a fresh pointer
				// from the native side.
				while ((stringLength = FoamArraySelectString(ref hValue, hName, iIndex, m_hData, NULLDataUnit)) != 0)
				{
					arg_piErrStore = stringLength;
					sValue = Marshal.PtrToStringAnsi(hValue);
					oStrings.Add(sValue);
					hValue = IntPtr.Zero;
					iIndex++;
        }
				Marshal.FreeHGlobal(hName);

        // iIndex counts successful reads, so it equals oStrings.Count here.
        if (iIndex > 0)
        {
          values = new string[oStrings.Count];
          values = (string[])oStrings.ToArray(typeof(string));
        }
        else
          return arg_sDefault;
      }
      catch (Exception e)
      {
        if (DisplayErrors) CsFec.DisplayError(e);
      }

      return values;
    }

		/// <summary>
		/// UTF-8 counterpart of getStringArray, decoding each entry with Utf8Ptr2String. The
		/// stopping rule and results are the same.
		/// </summary>
		public string[] getStringWArray(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
		{
			if (!isData()) return arg_sDefault;

			string[] values = null;

			try
			{
				int iIndex = 0;
				ArrayList oStrings = new ArrayList();
				IntPtr hValue = IntPtr.Zero,
				hName;
				string sValue;

				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				int stringLength = 0;
				arg_piErrStore = 0;
				while ((stringLength = FoamArraySelectString(ref hValue, hName, iIndex, m_hData, NULLDataUnit)) != 0)
				{
					arg_piErrStore = stringLength;
					sValue = Utf8Ptr2String(hValue);
					oStrings.Add(sValue);
					hValue = IntPtr.Zero;
					iIndex++;
				}
				Marshal.FreeHGlobal(hName);

				if (iIndex > 0)
				{
					values = new string[oStrings.Count];
					values = (string[])oStrings.ToArray(typeof(string));
				}
				else
					return arg_sDefault;
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			return values;
		}

		/// <summary>
		/// Sizes the result from getMemberCount and then reads each index from 0 up to that count.
		/// The first index whose select returns 0 makes the whole call return the default. A count
		/// of 0 also gives the default.
		/// </summary>
		public string[] getStringArray2(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
    {
      if (!isData()) return arg_sDefault;

      string[] values = null;

      try
      {
        values = new string[getMemberCount(arg_sName)];
        int stringLength = 0;
        arg_piErrStore = 0;
        for (int i = 0; i < values.Length; i++)
        {
          IntPtr hValue = IntPtr.Zero;
					// A new ANSI name buffer is made and freed for each index.
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					stringLength = FoamArraySelectString(ref hValue, hName, i, m_hData, NULLDataUnit);
					Marshal.FreeHGlobal(hName);
					if (stringLength == 0) return arg_sDefault;
          arg_piErrStore = stringLength;
          string sValue = Marshal.PtrToStringAnsi(hValue);
          values[i] = sValue;
				}
      }
      catch (Exception e)
      {
        if (DisplayErrors) CsFec.DisplayError(e);
      }

      if (values.Length == 0) return arg_sDefault;
      return values;
    }

		/// <summary>
		/// UTF-8 counterpart of getStringArray2, with the same count-then-read rule.
		/// </summary>
		public string[] getStringWArray2(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
		{
			if (!isData()) return arg_sDefault;

			string[] values = null;

			try
			{
				values = new string[getMemberCount(arg_sName)];
				int stringLength = 0;
				arg_piErrStore = 0;
				for (int i = 0; i < values.Length; i++)
				{
					IntPtr hValue = IntPtr.Zero;
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					stringLength = FoamArraySelectString(ref hValue, hName, i, m_hData, NULLDataUnit);
					Marshal.FreeHGlobal(hName);
					if (stringLength == 0) return arg_sDefault;
					arg_piErrStore = stringLength;
					string sValue = Utf8Ptr2String(hValue);
					values[i] = sValue;
				}
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (values.Length == 0) return arg_sDefault;
			return values;
		}

		/// <summary>
		/// Same flow as getString, but through the Crypt select, with ANSI decoding.
		/// </summary>
		public string getStringCrypt(string arg_sName, string arg_sDefault, ref int arg_piErrStore, int arg_iIndex = 0)
    {
      if (!isData()) return arg_sDefault;

      IntPtr hValue = IntPtr.Zero,
				hName;
			string sValue;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectStringCrypt(ref hValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_sDefault;
			else
			{
				sValue = Marshal.PtrToStringAnsi(hValue);
				return sValue;
			}
		}

		/// <summary>
		/// Same flow as getStringCrypt, but decodes the returned bytes as UTF-8 through
		/// Utf8Ptr2String.
		/// </summary>
		public string getStringWCrypt(string arg_sName, string arg_sDefault, ref int arg_piErrStore, int arg_iIndex = 0)
		{
			if (!isData()) return arg_sDefault;

			IntPtr hValue = IntPtr.Zero,
				hName;
			string sValue;

			try
			{
				hName = Marshal.StringToHGlobalAnsi(arg_sName);
				arg_piErrStore = FoamArraySelectStringCrypt(ref hValue, hName, arg_iIndex, m_hData, NULLDataUnit);
				Marshal.FreeHGlobal(hName);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0)
			{
				return arg_sDefault;
			}
			else
			{
				sValue = Utf8Ptr2String(hValue);
				return sValue;
			}
		}

		/// <summary>
		/// Collects Crypt strings from index 0 upward until a read gives null. That happens for a
		/// failed select, and also for a null text pointer, since null is the default passed in.
		/// </summary>
		public string[] getStringCryptArray(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
    {
      if (!isData()) return arg_sDefault;

      string[] values = null;

      try
      {
        // count members
				int iIndex = 0, iFound = 0;
				ArrayList oStrings = new ArrayList();
        // Each index is read twice, once to test for null and once to store. A missing element
        // ends the loop, and so does one whose text pointer is null. The test read has its own
        // store, so the read that ends the loop does not clear the result of the stored ones.
        arg_piErrStore = 0;
        while (getStringCrypt(arg_sName, null, ref iFound, iIndex) != null)
				{
					oStrings.Add(getStringCrypt(arg_sName, null, ref arg_piErrStore, iIndex));
					iIndex++;
        }

        // create array & fill with data
        values = new string[oStrings.Count];
        values = (string[])oStrings.ToArray(typeof(string));
      }
      catch (Exception e)
      {
        if (DisplayErrors) CsFec.DisplayError(e);
      }

      // With no element read, the store is still 0 from before the loop, so the default is
      // returned. For three stored entries, the loop tests indices 0 to 3 and returns three
      // strings.
      if (arg_piErrStore == 0) return arg_sDefault;
      return values;
    }

		/// <summary>
		/// UTF-8 counterpart of getStringCryptArray, with the same double-read loop and default
		/// rule.
		/// </summary>
		public string[] getStringWCryptArray(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
		{
			if (!isData()) return arg_sDefault;

			string[] values = null;

			try
			{
				// count members
				int iIndex = 0, iFound = 0;
				ArrayList oStrings = new ArrayList();
				arg_piErrStore = 0;
				while (getStringWCrypt(arg_sName, null, ref iFound, iIndex) != null)
				{
					oStrings.Add(getStringWCrypt(arg_sName, null, ref arg_piErrStore, iIndex));
					iIndex++;
				}

				// create array & fill with data
				values = new string[oStrings.Count];
				values = (string[])oStrings.ToArray(typeof(string));
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_sDefault;
			return values;
		}

		/// <summary>
		/// Sizes the result from getMemberCount and reads each index with getStringCrypt. A failed
		/// index leaves null in its slot. The store keeps only the last index's result, so only
		/// that read decides whether the default replaces the whole array.
		/// </summary>
		public string[] getStringCryptArray2(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
    {
      if (!isData()) return arg_sDefault;

      string[] values = null;

      try
      {
        values = new string[getMemberCount(arg_sName)];
        for (int i = 0; i < values.Length; i++)
          values[i] = getStringCrypt(arg_sName, null, ref arg_piErrStore, i);
      }
      catch (Exception e)
      {
        if (DisplayErrors) CsFec.DisplayError(e);
      }

      if (arg_piErrStore == 0) return arg_sDefault;
      return values;
    }

		/// <summary>
		/// UTF-8 counterpart of getStringCryptArray2, with the same rules.
		/// </summary>
		public string[] getStringWCryptArray2(string arg_sName, string[] arg_sDefault, ref int arg_piErrStore)
		{
			if (!isData()) return arg_sDefault;

			string[] values = null;

			try
			{
				values = new string[getMemberCount(arg_sName)];
				for (int i = 0; i < values.Length; i++)
					values[i] = getStringWCrypt(arg_sName, null, ref arg_piErrStore, i);
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (arg_piErrStore == 0) return arg_sDefault;
			return values;
		}

		/// <summary>
		/// Passes a destination path and a member to the native file select and returns true for a
		/// non-zero result. arg_piErrStore is never written. This member has no try block, so
		/// exceptions from the native call reach the caller.
		/// </summary>
		public bool getFile(string arg_sName, string arg_sFileName, ref int arg_piErrStore, int arg_iIndex = 0)
    {
			bool bRet = false;
			if (isData())
			{
				IntPtr ptrDestinationPath = Marshal.StringToHGlobalAnsi(arg_sFileName);
				IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
				bRet = (FoamArraySelectFileByName(ptrDestinationPath, hName, arg_iIndex, m_hData, NULLDataUnit) != 0);
				Marshal.FreeHGlobal(ptrDestinationPath);
				Marshal.FreeHGlobal(hName);
			}
			return bRet;
    }

		/// <summary>
		/// Starts a member enumeration of this unit. arg_pEnum must start as NULLEnumHandle and be
		/// passed unchanged to getNextElement. FoamTypeInvalid comes back for an empty wrapper or
		/// after an exception, while the end of the walk is FoamTypeEmptyTerminatorSlash0.
		/// </summary>
		public FOAM_DATA_TYPE getFirstElement(ref string arg_sMemberName, ref IntPtr arg_pEnum)
		{
			if (!isData()) return FOAM_DATA_TYPE.FoamTypeInvalid;

			IntPtr hMemberName;
			FOAM_DATA_TYPE DataType;

			try
			{
				hMemberName = IntPtr.Zero;
				DataType = FoamGetFirstElement(m_hData, ref hMemberName, ref arg_pEnum);
				// The name pointer is read as ANSI text on each call. A zero pointer yields null.
				arg_sMemberName = Marshal.PtrToStringAnsi(hMemberName);

				return DataType;
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			return FOAM_DATA_TYPE.FoamTypeInvalid;
    }

		/// <summary>
		/// Continues from arg_pNext alone. m_hData is checked only for emptiness, so the
		/// enumeration handle decides which unit is walked.
		/// </summary>
		public FOAM_DATA_TYPE getNextElement(ref string arg_ppMemberName, ref IntPtr arg_pNext)
		{
			if (!isData()) return FOAM_DATA_TYPE.FoamTypeInvalid;

			IntPtr hMemberName;
			FOAM_DATA_TYPE DataType;

			try
			{
				hMemberName = IntPtr.Zero;
				DataType = FoamGetNextElement(ref hMemberName, ref arg_pNext);
				arg_ppMemberName = Marshal.PtrToStringAnsi(hMemberName);

				return DataType;
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			return FOAM_DATA_TYPE.FoamTypeInvalid;
    }

		/// <summary>
		/// Starts an index walk over one member. It returns the first index, or -1 when the wrapper
		/// is empty or an exception occurs.
		/// </summary>
		public int getFirstIndex(string arg_sMemberName, ref IntPtr arg_pNext)
		{
			if (!isData()) return -1;

			IntPtr hMemberName;
			int iIndex;

			try
			{
				hMemberName = Marshal.StringToHGlobalAnsi(arg_sMemberName);
				iIndex = FoamGetFirstIndex(m_hData, hMemberName, ref arg_pNext);
				Marshal.FreeHGlobal(hMemberName);

				return iIndex;
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			return -1;
    }

		/// <summary>
		/// The member name is not used. The enumeration handle from getFirstIndex already fixes the
		/// member.
		/// </summary>
		public int getNextIndex(string arg_sMemberName, ref IntPtr arg_pNext)
		{
			if (!isData()) return -1;

			int iIndex;

			try
			{
				iIndex = FoamGetNextIndex(ref arg_pNext);

				return iIndex;
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			return -1;
		}

    /// <summary>
    /// Returns the native type of a member, or FoamTypeInvalid for an empty wrapper or after an
    /// exception. Callers in this class treat FoamTypeEmptyTerminatorSlash0 as "member absent".
    /// </summary>
    public FOAM_DATA_TYPE getElementType(string arg_sMemberName)
    {
      if (isData())
      {
        try
        {
          IntPtr hMemberName = Marshal.StringToHGlobalAnsi(arg_sMemberName);
          FOAM_DATA_TYPE hDataType = FoamGetElementType(m_hData, hMemberName);
          Marshal.FreeHGlobal(hMemberName);

          return hDataType;
        }
        catch (Exception e)
        {
          if (DisplayErrors) CsFec.DisplayError(e);
        }
      }

      return FOAM_DATA_TYPE.FoamTypeInvalid;
    }

    /// <summary>
    /// Splits a trailing "[n]" off a member name. A name without a final ']' passes through
    /// unchanged with its index. An empty name gives null. A final ']' with no '[', or with '[' at
    /// position 0, also gives null. The number inside the brackets is used only when the index
    /// passed in is -1, and the chosen index is written to the storage argument.
    /// </summary>
    internal static string getCorrectMemberName(string arg_sFuzzyMemberName, int arg_iFuzzyIndex, ref int arg_riCorrectIndexStorage)
    {
      if (arg_sFuzzyMemberName.Length > 0)
      {
        int iTempInd;
        string sCorrectMemberName = arg_sFuzzyMemberName;

        if (arg_sFuzzyMemberName.LastIndexOf(']') == (arg_sFuzzyMemberName.Length - 1))
        {
          if (arg_sFuzzyMemberName.LastIndexOf('[') >= 0)
          {
            if ((iTempInd = arg_sFuzzyMemberName.LastIndexOf('[')) > 0)
            {
              // "items[2]" becomes "items" plus a trailing "\0", which is the form later
              // marshalled.
              sCorrectMemberName = arg_sFuzzyMemberName.Substring(0, iTempInd) + "\0";
              if (arg_iFuzzyIndex == -1)
              {
                // Parses the text between the brackets. For "items[2]", iTempInd is 5, so
                // Substring(6, 1) is "2". Text that is empty or non-numeric throws a
                // FormatException.
                arg_iFuzzyIndex = Convert.ToInt32(arg_sFuzzyMemberName.Substring(iTempInd + 1, arg_sFuzzyMemberName.Length - iTempInd - 2));
              }
            }
            else
              return null;
          }
          else
            return null;
        }

        // Written only on the non-null path. When null is returned, the caller's storage keeps its
        // old value.
        arg_riCorrectIndexStorage = arg_iFuzzyIndex;
        return sCorrectMemberName;
      }
      else
        return null;
    }

    /// <summary>
    /// Saves the unit to a file. An existing file of that name is deleted first when the unit has
    /// data and the name is non-empty. The unit is then sent through a CsFoamConnection opened on
    /// "file/" plus the name, and sendData's result is returned.
    /// </summary>
    public bool writeData(string arg_sFileName)
		{
      bool ret = false;

      if (isData() && arg_sFileName != null && arg_sFileName.Length > 0)
			{
				if (System.IO.File.Exists(arg_sFileName)) System.IO.File.Delete(arg_sFileName);
			}

			// The connection is opened even when this wrapper is empty. In that case a wrapper
			// around a zero handle is passed to sendData.
			CsFoamConnection oConnection = new CsFoamConnection("file/" + arg_sFileName);
			if (oConnection.IsOk())
			{
        // The sending wrapper shares m_hData but does not own it, so nothing it does at disposal
        // frees this unit.
        CsFoamDataUnit oDataUnit = new CsFoamDataUnit(m_hData);
        ret = oConnection.sendData(ref oDataUnit);
				oConnection.disconnectFromServer();
			}

      return ret;
    }

		/// <summary>
		/// Returns FoamPackArray's result as the member count, or 0 for an empty wrapper or after
		/// an exception.
		/// </summary>
		public int getMemberCount(string arg_sMemberName)
    {
      if (isData())
			{
        try
				{
          IntPtr hMemberName = Marshal.StringToHGlobalAnsi(arg_sMemberName);
					int iCount = FoamPackArray(m_hData, hMemberName);
					Marshal.FreeHGlobal(hMemberName);

					return iCount;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return 0;
    }

		/// <summary>
		/// Replaces the current unit with a new empty one. The old unit is freed first if owned. On
		/// success the new one is owned. If creation fails, the wrapper ends empty and the result
		/// is false.
		/// </summary>
		public bool createDataUnit()
		{
			resetObject();

			try
			{
				m_hData = FoamCreateDataUnit();
			}
			catch (Exception e)
			{
				if (DisplayErrors) CsFec.DisplayError(e);
			}

			if (isData())
			{
				m_bAutodelete = true;
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Drops the current handle and frees it only when AutoDelete is set. Handles that are not
		/// owned are just forgotten. AutoDelete itself is not changed.
		/// </summary>
		public void resetObject()
		{
			if (isData())
			{
				if (m_bAutodelete)
				{
					try
					{
						FoamFreeDataUnit(m_hData);
					}
					catch (Exception e)
					{
						if (DisplayErrors) CsFec.DisplayError(e);
					}
				}

				// Cleared even if FoamFreeDataUnit threw, so the wrapper never keeps a handle
				// after a reset.
				unsetDataUnit();
			}
		}

		/// <summary>
		/// Adopts a raw handle after releasing the old one. AutoDelete is left as it was, so after
		/// createDataUnit, a handle set here is also freed on Dispose.
		/// </summary>
		public void setDataUnit(IntPtr arg_oDataUnit)
		{
			resetObject();
			m_hData = arg_oDataUnit;
		}

		public void unsetDataUnit()
		{
			m_hData = IntPtr.Zero;
    }

    /// <summary>
    /// Removes one entry by name and index and returns true for a non-zero native result.
    /// copyElementFrom passes -1 as the index.
    /// </summary>
    public bool removeElement(string arg_sName, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
          IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetval = (FoamRemove(hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetval;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

      return false;
    }

    /// <summary>
    /// Parses a unit from text. Null or empty input gives NULLDataUnit without a native call, and
    /// so does any exception. The raw handle is returned unwrapped, so whoever wraps it chooses
    /// whether it is freed.
    /// </summary>
    public static IntPtr createDataUnitFromBuffer(string arg_sBuffer)
    {
      if (String.IsNullOrEmpty(arg_sBuffer))
      {
        return CsFoamDataUnit.NULLDataUnit;
      }

      try
      {
        // The text is passed as ANSI bytes, so characters outside the system code page are
        // replaced during marshalling.
        IntPtr hBuffer = Marshal.StringToHGlobalAnsi(arg_sBuffer);
        IntPtr hRetVal = FoamReadBuffer(hBuffer);
        Marshal.FreeHGlobal(hBuffer);
        return hRetVal;
      }
      catch
      {
        return NULLDataUnit;
      }
    }

    /// <summary>
    /// Forwards to the two-argument overload with index 0.
    /// </summary>
    public IntPtr createSubUnit(string arg_sName)
    {
      return createSubUnit(arg_sName, 0);
    }

    /// <summary>
    /// Creates a sub unit under this unit and returns its handle unwrapped, or NULLDataUnit when
    /// the wrapper is empty or an exception occurs.
    /// </summary>
    public IntPtr createSubUnit(string arg_sName, int arg_iIndex = 0)
    {
      IntPtr hName, hData;
      if (isData())
			{
        try
				{
          hName = Marshal.StringToHGlobalAnsi(arg_sName);
					hData = FoamCreateSubUnit(hName, arg_iIndex, m_hData);
					Marshal.FreeHGlobal(hName);
					return hData;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

      return NULLDataUnit;
    }

		/// <summary>
		/// Inserts another wrapper's unit under a name and index. On success, the element wrapper
		/// is pointed at the handle the native call returns. It returns false if either wrapper is
		/// empty, if the native call gives zero, or if an exception occurs.
		/// </summary>
		public bool insertElementAsSubUnit(ref CsFoamDataUnit arg_roElement, string arg_sName, int arg_iIndex = 0)
		{
			if (isData() && arg_roElement.isData())
			{
				// Cleared before the insert, so the setDataUnit below does not free the element's
				// original unit. The element wrapper also stays non-owning afterwards.
				arg_roElement.m_bAutodelete = false;
				try
				{
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					IntPtr hData = FoamInsertAsSubUnit(hName, arg_iIndex, m_hData, arg_roElement.getDataUnit());
					Marshal.FreeHGlobal(hName);

					if (isData(hData))
					{
						// Replaces the element's handle with the inserted one, so later calls on
						// the element act on the unit that now sits inside this one.
						arg_roElement.setDataUnit(hData);
						return true;
					}
				}
				catch(Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}
			return false;
		}

		/// <summary>
		/// Replaces this unit with an owned duplicate of the source. Because resetObject runs
		/// first, passing this same wrapper frees its own unit when it is owned, clears it, and
		/// returns false.
		/// </summary>
		public bool dupDataUnit(CsFoamDataUnit arg_oSource)
		{
			resetObject();
			if (arg_oSource.isData())
			{
				try
				{
					m_hData = FoamDupDataUnit(arg_oSource.getDataUnit());
					if (isData())
					{
						m_bAutodelete = true;
						return true;
					}
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}

			}

			return false;
    }
    #region setters
    /// <summary>
    /// Setter pattern shared below: an empty wrapper gives false. Otherwise the name is marshalled
    /// as ANSI, the value is passed with name, index and handle, and a non-zero native result gives
    /// true. Exceptions give false, and are reported only when DisplayErrors is on.
    /// </summary>
    public bool setBool(string arg_sName, bool arg_bValue, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
          IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetBool(arg_bValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		/// <summary>
		/// The char goes out as a single ANSI byte under CharSet.Ansi. The getter reads it back as
		/// text and takes its first character.
		/// </summary>
		public bool setChar(string arg_sName, char arg_cValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetChar(arg_cValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		public bool setUChar(string arg_sName, byte arg_cValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetUChar(arg_cValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		public bool setShort(string arg_sName, short arg_wValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetShort(arg_wValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		public bool setUShort(string arg_sName, ushort arg_wValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetUShort(arg_wValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		public bool setLong(string arg_sName, int arg_lValue, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
          IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetLong(arg_lValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		public bool setULong(string arg_sName, uint arg_lValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetULong(arg_lValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		public bool setLongLong(string arg_sName, long arg_llValue, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
          IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetLongLong(arg_llValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		public bool setULongLong(string arg_sName, ulong arg_llValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetULongLong(arg_llValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		public bool setFloat(string arg_sName, float arg_fValue, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
          IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetFloat(arg_fValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		public bool setDouble(string arg_sName, double arg_dValue, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
          IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetDouble(arg_dValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		public bool setString(string arg_sName, string arg_sValue, int arg_iIndex = 0)
		{
      if (isData())
			{
        try
				{
          // A null or empty value is replaced by "\0", so a valid buffer is always passed and its
          // first byte is zero, just like an empty C string.
          IntPtr hValue = Marshal.StringToHGlobalAnsi(String.IsNullOrEmpty(arg_sValue) ? "\0" : arg_sValue),
						hName = Marshal.StringToHGlobalAnsi(arg_sName);
          bool bRetVal = (FoamSetString(hValue, hName, arg_iIndex, m_hData) != 0);
          Marshal.FreeHGlobal(hValue);
          Marshal.FreeHGlobal(hName);
					return bRetVal;
        }
        catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		/// <summary>
		/// Copies a string into unmanaged memory as NUL-terminated UTF-8, to be freed with
		/// FreeHGlobal. For "é", GetMaxByteCount(1) is 6, so the buffer has 7 zeroed bytes.
		/// GetBytes writes C3 A9 and returns 2, size becomes 3, and C3 A9 00 is copied. A null
		/// string throws, which is why callers substitute "\0" first.
		/// </summary>
		private static IntPtr String2Utf8Ptr(string s)
		{
			int size = Encoding.UTF8.GetMaxByteCount(s.Length) + 1;
			byte[] utf8 = new byte[size];
			// The + 1 takes in the zero byte that follows the encoded bytes in the freshly zeroed
			// array, so the unmanaged copy is terminated.
			size = Encoding.UTF8.GetBytes(s, 0, s.Length, utf8, 0) + 1;
			IntPtr result = Marshal.AllocHGlobal(size);
			Marshal.Copy(utf8, 0, result, size);
			return result;
		}

		/// <summary>
		/// Stores the text as UTF-8 bytes through the same FoamSetString call as setString, which
		/// getStringW decodes again.
		/// </summary>
		public bool setStringW(string arg_sName, string arg_sValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hValue = String2Utf8Ptr(String.IsNullOrEmpty(arg_sValue) ? "\0" : arg_sValue),
						hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetString(hValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hValue);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		/// <summary>
		/// Replaces a whole string member. It calls removeElement for each index below the count
		/// getMemberCount reports, then writes the values at indices 0 to n-1. A null array writes
		/// one empty string at index 0, and null entries are written as empty strings.
		/// </summary>
		public bool setStringArray(string arg_sName, string[] arg_sValues)
    {
      int iIndex = 0;
      bool bRetVal = true;

      int iCurCount = getMemberCount(arg_sName);
      for (iIndex = 0; iIndex < iCurCount; iIndex++)
        removeElement(arg_sName, iIndex);

			// update curMemCount
      getMemberCount(arg_sName);

			iIndex = 0;
			if (arg_sValues == null)
			{
				bRetVal = setString(arg_sName, "", 0);
			}
			else
			{
				foreach (string s in arg_sValues)
				{
					if (s != null)
						bRetVal = setString(arg_sName, s, iIndex++);
					else
						bRetVal = setString(arg_sName, "", iIndex++);
				}
			}
			// Only the last write's result is returned, so a failure at an earlier index is not
			// reported. An empty array writes nothing and returns true.
			return bRetVal;
    }

		/// <summary>
		/// UTF-8 counterpart of setStringArray, writing through setStringW with the same
		/// remove-then-write order.
		/// </summary>
		public bool setStringWArray(string arg_sName, string[] arg_sValues)
		{
			int iIndex = 0;
			bool bRetVal = true;

			int iCurCount = getMemberCount(arg_sName);
			for (iIndex = 0; iIndex < iCurCount; iIndex++)
				removeElement(arg_sName, iIndex);

			// update curMemCount
			getMemberCount(arg_sName);

			iIndex = 0;
			if (arg_sValues == null)
			{
				bRetVal = setStringW(arg_sName, "", 0);
			}
			else
			{
				foreach (string s in arg_sValues)
				{
					if (s != null)
						bRetVal = setStringW(arg_sName, s, iIndex++);
					else
						bRetVal = setStringW(arg_sName, "", iIndex++);
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// params form, so values can be listed inline. Calling it with no values passes an empty
		/// array, which writes nothing.
		/// </summary>
		public bool setStringArray2(string arg_sName, params string[] arg_sValues)
    {
      return setStringArray(arg_sName, arg_sValues);
    }

		public bool setStringWArray2(string arg_sName, params string[] arg_sValues)
		{
			return setStringWArray(arg_sName, arg_sValues);
		}

		/// <summary>
		/// Same marshalling as setString, including the "\0" replacement, but through the Crypt
		/// setter.
		/// </summary>
		public bool setStringCrypt(string arg_sName, string arg_sValue, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
          IntPtr hValue = Marshal.StringToHGlobalAnsi(String.IsNullOrEmpty(arg_sValue) ? "\0" : arg_sValue),
						hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetStringCrypt(hValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hValue);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		/// <summary>
		/// UTF-8 counterpart of setStringCrypt, built with String2Utf8Ptr.
		/// </summary>
		public bool setStringWCrypt(string arg_sName, string arg_sValue, int arg_iIndex = 0)
		{
			if (isData())
			{
				try
				{
					IntPtr hValue = String2Utf8Ptr(String.IsNullOrEmpty(arg_sValue) ? "\0" : arg_sValue),
						hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetStringCrypt(hValue, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hValue);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
		}

		/// <summary>
		/// Crypt counterpart of setStringArray, with the same remove-then-write order, null
		/// handling and last-result return.
		/// </summary>
		public bool setStringArrayCrypt(string arg_sName, string[] arg_sValues)
    {
      int iIndex;
      bool bRetVal = true;

      int iCurCount = getMemberCount(arg_sName);
      for (iIndex = 0; iIndex < iCurCount; iIndex++)
        removeElement(arg_sName, iIndex);

			// update curMemCount
			getMemberCount(arg_sName);

			iIndex = 0;
			if (arg_sValues == null)
			{
				bRetVal = setStringCrypt(arg_sName, "", 0);
			}
			else
			{
				foreach (string s in arg_sValues)
				{
					if (s != null)
						bRetVal = setStringCrypt(arg_sName, s, iIndex++);
					else
						bRetVal = setStringCrypt(arg_sName, "", iIndex++);
				}
			}
			return bRetVal;
    }

		/// <summary>
		/// UTF-8 Crypt counterpart, writing each entry through setStringWCrypt.
		/// </summary>
		public bool setStringWArrayCrypt(string arg_sName, string[] arg_sValues)
		{
			int iIndex;
			bool bRetVal = true;

			int iCurCount = getMemberCount(arg_sName);
			for (iIndex = 0; iIndex < iCurCount; iIndex++)
				removeElement(arg_sName, iIndex);

			// update curMemCount
			getMemberCount(arg_sName);

			iIndex = 0;
			if (arg_sValues == null)
			{
				bRetVal = setStringWCrypt(arg_sName, "", 0);
			}
			else
			{
				foreach (string s in arg_sValues)
				{
					if (s != null)
						bRetVal = setStringWCrypt(arg_sName, s, iIndex++);
					else
						bRetVal = setStringWCrypt(arg_sName, "", iIndex++);
				}
			}
			return bRetVal;
		}

		public bool setStringArray2Crypt(string arg_sName, params string[] arg_sValues)
    {
      return setStringArrayCrypt(arg_sName, arg_sValues);
    }

		public bool setStringWArray2Crypt(string arg_sName, params string[] arg_sValues)
		{
			return setStringWArrayCrypt(arg_sName, arg_sValues);
		}

		/// <summary>
		/// Stores a byte array. A null array returns false before any native call. The length sent
		/// is always the whole array.
		/// </summary>
		public bool setBin(string arg_sName, byte[] bindata, int arg_iIndex = 0)
		{
      if (isData())
			{
        try
				{
					if (bindata == null) return false;
					var lenSrc = bindata.Length;

					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetBin(bindata, lenSrc, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		/// <summary>
		/// Same as setBin but through the Crypt binary setter.
		/// </summary>
		public bool setBinCrypt(string arg_sName, byte[] bindata, int arg_iIndex = 0)
    {
      if (isData())
			{
        try
				{
					if (bindata == null)
						return false;
					var lenSrc = bindata.Length;
					IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
					bool bRetVal = (FoamSetBinCrypt(bindata, lenSrc, hName, arg_iIndex, m_hData) != 0);
					Marshal.FreeHGlobal(hName);
					return bRetVal;
				}
				catch (Exception e)
				{
					if (DisplayErrors) CsFec.DisplayError(e);
				}
			}

			return false;
    }

		/// <summary>
		/// Passes a source file path and a member to the native file setter and returns true for a
		/// non-zero result. Like getFile, it has no try block, so exceptions reach the caller.
		/// </summary>
		public bool setFile(string arg_sName, string arg_sFileName, int arg_iIndex = 0)
    {
      if (isData())
			{
				IntPtr ptrDestinationPath = Marshal.StringToHGlobalAnsi(arg_sFileName);
        IntPtr hName = Marshal.StringToHGlobalAnsi(arg_sName);
				bool bReturn = (FoamSetFileByName(ptrDestinationPath, hName, arg_iIndex, m_hData) != 0);
				Marshal.FreeHGlobal(ptrDestinationPath);
				Marshal.FreeHGlobal(hName);
				return bReturn;
			}

			return false;
    }
#endregion
#region dataunit ops
    /// <summary>
    /// The two-argument form always copies every index, because -1 is the wildcard index below. The
    /// null-name branch and the sub-unit copy both rely on it.
    /// </summary>
    public bool copyElementFrom(ref CsFoamDataUnit arg_roSource, string arg_sMemberName)
    {
      return copyElementFrom(ref arg_roSource, arg_sMemberName, -1);
    }

    /// <summary>
    /// Copies a member from another wrapper. A null name copies every source member, and -1 or a
    /// "name[n]" form with -1 picks the indices. Struct members are merged recursively or inserted.
    /// The UChar, Crypt, file, binary and DataUnit types are not copied, and the result is then
    /// false.
    /// </summary>
    public bool copyElementFrom(ref CsFoamDataUnit arg_roSource, string arg_sMemberName, int arg_iIndex = 0)
    {
      int iIndex;
      string sCorrectMemberName;
      // Walks the source's members and copies each through the two-argument overload. The first
      // failure stops the walk and returns false.
      if (arg_sMemberName == null)
      {
        string sFirstMemberName = null;
        IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
        FOAM_DATA_TYPE iType = arg_roSource.getFirstElement(ref sFirstMemberName, ref hEnum);
        while (iType != FOAM_DATA_TYPE.FoamTypeEmptyTerminatorSlash0)
        {
          if (!copyElementFrom(ref arg_roSource, sFirstMemberName))
            return false;

          iType = arg_roSource.getNextElement(ref sFirstMemberName, ref hEnum);
        }
        return true;
      }
      else
      {
        iIndex = arg_iIndex;
        // iIndex is passed as both the fuzzy index and its storage. With -1, "tags[2]" selects
        // index 2 and a plain "tags" stays -1, which means every index.
        if ((sCorrectMemberName = getCorrectMemberName(arg_sMemberName, iIndex, ref iIndex)) != null)
        {
          FOAM_DATA_TYPE iSrcType = arg_roSource.getElementType(sCorrectMemberName);
          // A member absent from the source ends the call with false.
          if (iSrcType != FOAM_DATA_TYPE.FoamTypeEmptyTerminatorSlash0)
          {
            bool bRetVal = true;

						// remove if target element type is different
            FOAM_DATA_TYPE iDstType = getElementType(sCorrectMemberName);
            // A destination member with a different type is removed, with index -1, before any
            // entry is written, so the copy never mixes two types under one name.
            if ((iDstType != FOAM_DATA_TYPE.FoamTypeEmptyTerminatorSlash0) && (iDstType != iSrcType))
            {
              removeElement(sCorrectMemberName, -1);
            }

            // wildcard support
            if (iIndex == -1)
            {
              // Copies each source index by a recursive call with an explicit index. The corrected
              // name's trailing "\0" keeps getCorrectMemberName from parsing brackets again.
              IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
              int iSrcIndex = arg_roSource.getFirstIndex(sCorrectMemberName, ref hEnum);
              // The walk stops at the first index whose copy returns false.
              while ((iSrcIndex != -1) && bRetVal)
              {
                bRetVal = copyElementFrom(ref arg_roSource, sCorrectMemberName, iSrcIndex);
                iSrcIndex = arg_roSource.getNextIndex(sCorrectMemberName, ref hEnum);
              }
            }
            else // normal mode
            {
              int iErrStore = 0;

              // Each case reads the source value, with a fixed default, and writes it at the same
              // index. The setter's result is not checked, so scalar and string cases leave
              // bRetVal true even if the write fails.
              switch (iSrcType)
              {
                case FOAM_DATA_TYPE.FoamTypeBool:
                  setBool(sCorrectMemberName, arg_roSource.getBool(sCorrectMemberName, false, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeChar:
                  // A char that fails to read arrives as ' ', the default passed here.
                  setChar(sCorrectMemberName, arg_roSource.getChar(sCorrectMemberName, ' ', ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeShort:
                  setShort(sCorrectMemberName, arg_roSource.getShort(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeUShort:
                  setUShort(sCorrectMemberName, arg_roSource.getUShort(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeLong:
                  setLong(sCorrectMemberName, arg_roSource.getLong(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeULong:
                  setULong(sCorrectMemberName, arg_roSource.getULong(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeLongLong:
                  setLongLong(sCorrectMemberName, arg_roSource.getLongLong(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeULongLong:
                  setULongLong(sCorrectMemberName, arg_roSource.getULongLong(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeFloat:
                  setFloat(sCorrectMemberName, arg_roSource.getFloat(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeDouble:
                  setDouble(sCorrectMemberName, arg_roSource.getDouble(sCorrectMemberName, 0, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeString:
                  // A failed read gives null, which setString stores as an empty string.
                  setString(sCorrectMemberName, arg_roSource.getString(sCorrectMemberName, null, ref iErrStore, iIndex), iIndex);
                  break;

                case FOAM_DATA_TYPE.FoamTypeStruct:
                  // The source sub unit is wrapped without ownership, so leaving this scope never
                  // frees it.
                  CsFoamDataUnit oSrcDataUnit = new CsFoamDataUnit(arg_roSource.getSubUnit(sCorrectMemberName, iIndex));
                  if (oSrcDataUnit.isData())
                  {
                    CsFoamDataUnit oDstDataUnit = new CsFoamDataUnit(getSubUnit(sCorrectMemberName, iIndex));
                    if (!oDstDataUnit.isData())
                    {
                      // With no destination sub unit at this index, the source sub unit's handle
                      // is inserted as one. The insert's result is not checked.
                      insertElementAsSubUnit(ref oSrcDataUnit, sCorrectMemberName, iIndex);
                    }
                    else
                    {
                      IntPtr hEnum = CsFoamDataUnit.NULLEnumHandle;
                      string sSubMemberName = null;
                      FOAM_DATA_TYPE iSubMemberType = oSrcDataUnit.getFirstElement(ref sSubMemberName, ref hEnum);
                      while ((iSubMemberType != FOAM_DATA_TYPE.FoamTypeEmptyTerminatorSlash0) && bRetVal)
                      {
                        // With an existing destination sub unit, its members are merged one source
                        // member at a time. Each copy uses the two-argument overload, so every
                        // index is copied, and the first failure stops the loop.
                        bRetVal = oDstDataUnit.copyElementFrom(ref oSrcDataUnit, sSubMemberName);
                        iSubMemberType = oSrcDataUnit.getNextElement(ref sSubMemberName, ref hEnum);
                      }
                    }
                  }
                  else
                    bRetVal = false;
                  break;

                // UChar, StringCrypt, File, Bin, DataUnit and any other type reach this case and
                // make the copy return false.
                default:
                  bRetVal = false;
                  break;
              }
            }

            return bRetVal;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Loads a unit from a file through a CsFoamConnection on "file/" plus the name. It returns
    /// receiveData's result. A null or empty name returns false and leaves the current unit
    /// untouched.
    /// </summary>
    public bool readData(string arg_sFileName)
		{
			bool ret = false;
      if (arg_sFileName != null && arg_sFileName.Length > 0)
			{
				// A missing file returns false before any connection is opened and leaves no unit.
				if (!System.IO.File.Exists(arg_sFileName)) { resetObject(); return false; }

				// The connection is built only after the file is known to exist. If IsOk fails,
				// false is returned with this wrapper unchanged.
				CsFoamConnection oConnection = new CsFoamConnection("file/" + arg_sFileName);
				if (oConnection.IsOk())
				{
					// This wrapper itself is passed to receiveData, and disconnectFromServer runs
					// right after, whatever receiveData returns.
					ret = oConnection.receiveData(this);
					oConnection.disconnectFromServer();
				}
      }
      return ret;
    }
#endregion
    #endregion
  }
}
