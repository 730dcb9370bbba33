namespace foam_cswrapper
{
    /// <summary>
    /// Members take implicit values counting up from zero, so the order is part of the contract
    /// with the native library. Inserting or reordering a member shifts every later value.
    /// FoamTypeMax keeps the highest value so it can serve as an upper bound for valid item types.
    /// </summary>
    public enum FOAM_DATA_TYPE
    {
        /// <summary>
        /// invalid data inside
        /// </summary>
        FoamTypeInvalid,
        /// <summary>
        /// end of a walk (no further member); the same value as FoamTypeInvalid
        /// </summary>
        FoamTypeEmptyTerminatorSlash0 = 0,
        /// <summary>
        /// data is boolean
        /// </summary>
        FoamTypeBool,
        /// <summary>
        /// data is char
        /// </summary>
        FoamTypeChar,
        /// <summary>
        /// data is uchar
        /// </summary>
        FoamTypeUChar,
        /// <summary>
        /// data is short
        /// </summary>
        FoamTypeShort,
        /// <summary>
        /// data is ushort
        /// </summary>
        FoamTypeUShort,
        /// <summary>
        /// data is long
        /// </summary>
        FoamTypeLong,
        /// <summary>
        /// data is ulong
        /// </summary>
        FoamTypeULong,
        /// <summary>
        /// data is longlong
        /// </summary>
        FoamTypeLongLong,
        /// <summary>
        /// data is ulonglong
        /// </summary>
        FoamTypeULongLong,
        /// <summary>
        /// data is float
        /// </summary>
        FoamTypeFloat,
        /// <summary>
        /// data is double
        /// </summary>
        FoamTypeDouble,
        /// <summary>
        /// data is string
        /// </summary>
        FoamTypeString,
        /// <summary>
        /// data is filename
        /// </summary>
        FoamTypeFile,
        /// <summary>
        /// data is structure
        /// </summary>
        FoamTypeStruct,
        /// <summary>
        /// reserved not used
        /// </summary>
        FoamTypeDataUnit,
        /// <summary>
        /// binary data (binary block)
        /// </summary>
        FoamTypeBin,
        /// <summary>
        /// crypted string (value which can be encripted)
        /// </summary>
        FoamTypeStringCrypt,
        /// <summary>
        /// crypted binary data
        /// </summary>
        FoamTypeBinCrypt,
        /// <summary>
        /// invalid data item types
        /// </summary>
        FoamTypeMax,
        // aliases with the names of the native headers; explicit values, so nothing above moves
        FD_NOT_DEFINED = FoamTypeInvalid,
        FD_BOOL = FoamTypeBool,
        FD_CHAR = FoamTypeChar,
        FD_UCHAR = FoamTypeUChar,
        FD_SHORT = FoamTypeShort,
        FD_USHORT = FoamTypeUShort,
        FD_LONG = FoamTypeLong,
        FD_ULONG = FoamTypeULong,
        FD_LONGLONG = FoamTypeLongLong,
        FD_ULONGLONG = FoamTypeULongLong,
        FD_FLOAT = FoamTypeFloat,
        FD_DOUBLE = FoamTypeDouble,
        FD_STRING = FoamTypeString,
        FD_FILE = FoamTypeFile,
        FD_FOAM_UNIT = FoamTypeStruct,
        FD_FOAM_UNIT_ARRAY = FoamTypeDataUnit,
        FD_BIN = FoamTypeBin,
        FD_SCRIPT = FoamTypeStringCrypt
    };
}
