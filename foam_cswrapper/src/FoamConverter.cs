/*
 * Converts between CsFoamDataUnit, FOAMSerializer lists of SerFoamData entries, and XML files.
 * From a unit, EnumFoamDataUnit walks each element name and EnumFoamDataUnitArray each index,
 * adding one entry each and recursing into nested units; EnumFoamSer and EnumSerFoamDataArray
 * write the entries back through the typed setters. A string is read as an XML file path: ParseXML
 * takes the root's Connection and Data children, ParseXML2Data and ParseXML2SubUnit turn items
 * into values and mark each visited element handled so later walks skip it, and the public
 * ParseXML can send the result. Errors in the enum walks are reported and leave partial results;
 * XML errors propagate.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Globalization;

namespace foam_cswrapper
{

    /// <summary>
    /// Every conversion goes through the private walkers below, and ConvertFrom and ConvertTo use
    /// the same walker for the same pair of types, so a pair converts the same way whichever method
    /// is called.
    /// </summary>
    public class FoamConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // A string source counts as convertible because ConvertFrom treats it as the path of
            // an XML file, not as XML text.
            if (sourceType == typeof(FOAMSerializer) || sourceType == typeof(CsFoamDataUnit) || sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // String is not listed as a destination, so a request to convert to string is left to
            // the base converter.
            if (destinationType == typeof(CsFoamDataUnit) || destinationType == typeof(FOAMSerializer))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A FOAMSerializer becomes a fresh data unit filled entry by entry. An entry that
            // fails is reported through CsFec.DisplayError and skipped, so the returned unit can
            // be partial.
            if (value is FOAMSerializer && value != null)
            {
                CsFoamDataUnit oData = new CsFoamDataUnit(true);
                EnumFoamSer(value as FOAMSerializer, ref oData);
                return oData;
            }
            else if (value is CsFoamDataUnit && value != null)
            {
                // A data unit is walked into a new serializer, as in ConvertTo.
                FOAMSerializer oFoamSer = new FOAMSerializer();
                EnumFoamDataUnit(value as CsFoamDataUnit, ref oFoamSer);
                return oFoamSer;
            }
            else if (value is string && value != null)
            {
                // The string is loaded as an XML file path with sending turned off. A missing file
                // or bad XML throws out of this call, because the XML parsing path catches
                // nothing.
                CsFoamDataUnit oData = ParseXML(value as string, false);
                return oData;
            }
            // Other source types go to the base TypeConverter, which raises NotSupportedException
            // for sources it cannot convert.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Each branch needs both the destination type and the runtime type of value to match.
            // For example, a FOAMSerializer asked for as a FOAMSerializer matches no branch and
            // goes to the base converter.
            if (destinationType == typeof(CsFoamDataUnit) && value != null && value is FOAMSerializer)
            {
                CsFoamDataUnit oData = new CsFoamDataUnit(true);
                EnumFoamSer(value as FOAMSerializer, ref oData);
                return oData;
            }           
            else if (destinationType == typeof(FOAMSerializer) && value != null && value is CsFoamDataUnit)
            {
                FOAMSerializer oFoamSer = new FOAMSerializer();
                EnumFoamDataUnit(value as CsFoamDataUnit, ref oFoamSer);
                return oFoamSer;
            }
           else if (destinationType == typeof(CsFoamDataUnit) && value != null && value is string)
            {
                // As in ConvertFrom, the string is an XML file path and the data is never sent.
                CsFoamDataUnit oData = ParseXML(value as string, false);
                return oData;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Returning false keeps property browsers from expanding the converted value into child
        /// properties.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }
        /// <summary>
        /// Returning false means no fixed list of values is offered for selection.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        static IntPtr NULLEnumHandle = System.IntPtr.Zero;

        /// <summary>
        /// Walks the element names of a unit. getFirstElement and getNextElement share iEnumHandle
        /// by ref and return each element's type, and FoamTypeInvalid ends the loop. Each name and
        /// its type go to EnumFoamDataUnitArray, which adds one entry per index. An exception stops
        /// the walk and is shown through CsFec.DisplayError; the entries added so far stay in
        /// arg_oFoamSer.
        /// </summary>
        private void EnumFoamDataUnit(CsFoamDataUnit arg_oData, ref FOAMSerializer arg_oFoamSer)
        {
            FOAM_DATA_TYPE eDataType;
            IntPtr iEnumHandle = NULLEnumHandle;
            string sDataName = string.Empty;

            try
            {
                eDataType = arg_oData.getFirstElement(ref sDataName, ref iEnumHandle);
                while (eDataType != FOAM_DATA_TYPE.FoamTypeInvalid)
                {
                    EnumFoamDataUnitArray(arg_oData, sDataName, eDataType, ref arg_oFoamSer);
                    eDataType = arg_oData.getNextElement(ref sDataName, ref iEnumHandle);
                }
            }
            catch (System.Exception ex)
            {
                CsFec.DisplayError(ex);
            }
        }

        /// <summary>
        /// Adds one SerFoamData to arg_oFoamSer for each index of the named element, walking the
        /// indexes with getFirstIndex/getNextIndex until a negative index comes back. The value is
        /// read with the getter that matches arg_Type and is stored only when the getter leaves
        /// nStat nonzero.
        /// </summary>
        private void EnumFoamDataUnitArray(CsFoamDataUnit arg_oData, string arg_sName, FOAM_DATA_TYPE arg_Type, ref FOAMSerializer arg_oFoamSer)
        {
            //Local Vars
            IntPtr iEnumHandle = NULLEnumHandle;
            // Filled by getSubUnit each time a nested unit is found under this name.
            CsFoamDataUnit oData = new CsFoamDataUnit();
            //Local Fields

            int iIndex;
            bool bValue = false;
            char chValue = '\0';
            short shValue;
            ushort usValue;
            string sValue = null;

            int iValue = 0;
            uint uiValue = 0;
            Int64 lValue = 0;
            UInt64 ulValue = 0;
            double dValue = 0;
            float fValue = 0;
            IntPtr iBufferPtr = System.IntPtr.Zero;
            string sName = arg_sName;
            int nStat = 0;


            try
            {
                // An element with no indexes gives a negative first index, so no entry is added
                // for it.
                iIndex = arg_oData.getFirstIndex(sName, ref iEnumHandle);
                while (iIndex >= 0)
                {
                   // The entry starts with a null Value, so a failed read or an unhandled type
                   // still records the name, type and index. EnumSerFoamDataArray later skips null
                   // values, so such entries add nothing when converted back into a unit.
                   SerFoamData oFoamSerData = new SerFoamData(sName, arg_Type, null, iIndex);

                    switch (arg_Type)
                    {
                        case FOAM_DATA_TYPE.FoamTypeBool:
                            // The code treats a nonzero nStat as a successful read and stores the
                            // boxed value only then. The same test is used for every scalar type
                            // below.
                            bValue = arg_oData.getBool(sName, false, ref nStat, iIndex);
                            if (nStat != 0)
                            {

                                oFoamSerData.Value = bValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeChar:
                            chValue = arg_oData.getChar(sName, '\0', ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = chValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeShort:
                            shValue = arg_oData.getShort(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = shValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeUShort:
                            usValue = arg_oData.getUShort(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = usValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeLong:
                            // getLong returns an int, so FoamTypeLong is boxed as a 32-bit Int32,
                            // while FoamTypeLongLong below is boxed as Int64.
                            iValue = arg_oData.getLong(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = iValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeULong:
                            uiValue = arg_oData.getULong(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = uiValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeLongLong:
                            lValue = arg_oData.getLongLong(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = lValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeULongLong:
                            ulValue = arg_oData.getULongLong(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = ulValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeFloat:
                            fValue = arg_oData.getFloat(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = fValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeDouble:
                            dValue = arg_oData.getDouble(sName, 0, ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = dValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeString:
                            sValue = arg_oData.getString(sName, "", ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = sValue;
                            }
                            break;
                        case FOAM_DATA_TYPE.FoamTypeStringCrypt:
                            sValue = arg_oData.getStringCrypt(sName, "", ref nStat, iIndex);
                            if (nStat != 0)
                            {
                                oFoamSerData.Value = sValue;
                            }
                            break;
                        // UChar, Bin and File values are not read, so their entries keep a null
                        // Value.
                        case FOAM_DATA_TYPE.FoamTypeUChar:

                            break;
                        case FOAM_DATA_TYPE.FoamTypeBin:

                            break;
                        case FOAM_DATA_TYPE.FoamTypeFile:

                            break;
                        case FOAM_DATA_TYPE.FoamTypeStruct:
                        // A nested unit is stored as the inner FOAMSerializer, which
                        // EnumSerFoamDataArray reads back "as FOAMSerializer".
                        case FOAM_DATA_TYPE.FoamTypeDataUnit:
                            {
                                // getSubUnit fills oData by ref and returns whether a unit was
                                // found. The nested unit is walked into its own serializer by
                                // recursing into EnumFoamDataUnit, so each level of nesting adds
                                // one level of recursion.
                                if (arg_oData.getSubUnit(sName, iIndex, ref oData))
                                {
                                    FOAMSerializer oFoamSerSub = new FOAMSerializer();

                                    EnumFoamDataUnit(oData, ref oFoamSerSub);
                                    oFoamSerData.Value = oFoamSerSub;
                                }
                                break;
                            }
                    }
                    // The entry is added after the switch, so each index gives exactly one entry
                    // whatever its type.
                    arg_oFoamSer.Data.Add(oFoamSerData);
                    iIndex = arg_oData.getNextIndex(sName, ref iEnumHandle);
                }

            }
            catch (System.Exception ex)
            {
                // An exception reported here ends the index loop for this name only. It does not
                // leave this method, so EnumFoamDataUnit goes on with the next name.
                CsFec.DisplayError(ex);

            }

        }

        

        //-------------- FoamData Interface functions------------------------------------------------
        /// <summary>
        /// Serialises the data passed in the class FOAMSerializer to the CsFoamDataUnit
        /// This member is called recursively in order to allow for nested data
        /// </summary>
        /// <param name="arg_oFoamSer">The storage format for the data that needs serialisation</param>
        /// <param name="arg_oData">To instance of the CsFoamDataUnit class that the data should be serialised into</param>

        private void EnumFoamSer(FOAMSerializer arg_oFoamSer, ref CsFoamDataUnit arg_oData)
        {
            //Local Vars
            string sName = string.Empty;
            try
            {
                // Items are applied in list order. Each goes through EnumSerFoamDataArray, which
                // catches its own errors, so one bad item does not stop the rest.
                foreach (SerFoamData oItem in arg_oFoamSer.Data)
                {
                    EnumSerFoamDataArray(oItem.Name ,oItem.DataType, oItem.Index, oItem.Value, ref arg_oData);
                }

            }
            catch (System.Exception ex)
            {
                CsFec.DisplayError(ex);
            }
        }

        /// <summary>
        /// Serialises the data passed in the class FOAMSerializer to the CsFoamDataUnit
        /// This member is called recursively in order to allow for nested data
        /// </summary>
        /// <param name="arg_sName">Name of the data </param>
        /// <param name="arg_Type">data type of the data</param>
        /// <param name="arg_iIndex">array index of the data</param>
        /// <param name="arg_oValue">the data</param>
        /// <param name="arg_oData">To instance of the CsFoamDataUnit class that the data should be serialised into</param>
        private void EnumSerFoamDataArray(string arg_sName, FOAM_DATA_TYPE arg_Type, int arg_iIndex, object arg_oValue, ref CsFoamDataUnit arg_oData)
        {
            //Local Vars
            CsFoamDataUnit oData = new CsFoamDataUnit();
            string sName = arg_sName;
            int iIndex = arg_iIndex;

            try
            {
                // Entries with a negative index or a null Value, such as those written for values
                // that were not read, are skipped without error.
                if (iIndex >= 0 && arg_oValue != null)
                {

                    switch (arg_Type)
                    {
                        case FOAM_DATA_TYPE.FoamTypeBool:
                            arg_oData.setBool(sName, Convert.ToBoolean(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeChar:
                            arg_oData.setChar(sName, Convert.ToChar(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeShort:
                            // Convert accepts the boxed value of the matching type and also other
                            // convertible values, such as a numeric string: "12" with
                            // FoamTypeShort becomes 12. An out-of-range value such as 70000 throws
                            // OverflowException, which is caught below.
                            arg_oData.setShort(sName, Convert.ToInt16(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeUShort:
                            arg_oData.setUShort(sName, Convert.ToUInt16(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeLong:
                            arg_oData.setLong(sName, Convert.ToInt32(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeULong:
                            arg_oData.setULong(sName, Convert.ToUInt32(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeLongLong:
                            arg_oData.setLongLong(sName, Convert.ToInt64(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeULongLong:
                            arg_oData.setULongLong(sName, Convert.ToUInt64(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeFloat:
                            // The float is formatted with ToString and parsed back with
                            // float.Parse, and both steps use the current culture.
                            arg_oData.setFloat(sName, float.Parse(arg_oValue.ToString()), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeDouble:
                            arg_oData.setDouble(sName, Convert.ToDouble(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeString:
                            arg_oData.setString(sName, Convert.ToString(arg_oValue), iIndex);
                            break;
                        case FOAM_DATA_TYPE.FoamTypeStringCrypt:
                            arg_oData.setStringCrypt(sName, Convert.ToString(arg_oValue), iIndex);
                            break;
                        // UChar, Bin and File entries are ignored here, just as
                        // EnumFoamDataUnitArray never reads them.
                        case FOAM_DATA_TYPE.FoamTypeUChar:

                            break;
                        case FOAM_DATA_TYPE.FoamTypeBin:

                            break;
                        case FOAM_DATA_TYPE.FoamTypeFile:

                            break;
                        case FOAM_DATA_TYPE.FoamTypeStruct:
                        case FOAM_DATA_TYPE.FoamTypeDataUnit:
                            {
                                // The value is expected to be the nested FOAMSerializer stored by
                                // EnumFoamDataUnitArray. It is written into a fresh unit by
                                // recursion, and that unit is inserted under this name and index.
                                // If the value is some other type, the cast gives null,
                                // EnumFoamSer reports the resulting exception, and an empty unit
                                // is inserted.
                                CsFoamDataUnit oData2 = new CsFoamDataUnit(true);
                                EnumFoamSer(arg_oValue as FOAMSerializer, ref oData2);
                                arg_oData.insertElementAsSubUnit(ref oData2, sName, iIndex);
                                break;
                            }
                    }

                }

            }
            catch (System.Exception ex)
            {
                // Conversion and setter errors are reported here and the item is dropped. The
                // caller then goes on with the next item.
                CsFec.DisplayError(ex);

            }

        }

        //--------------- XML Parser --------------------------


        private void SetFoamData(FOAM_DATA_TYPE arg_eType, string arg_sName, string arg_sValue, int arg_iIndex, ref CsFoamDataUnit arg_oData)
        {
            // Writes one XML text value to the unit with the setter for arg_eType. Empty or null
            // text gives the type's zero value (false, '\0', 0 or ""), so an element with an empty
            // Value still sets its name. Parse errors are not caught and propagate to the XML
            // entry point. UChar, Invalid, BinCrypt, Max and types with no case set nothing, and
            // data units are handled by the callers before this point.
            if (arg_oData == null)
                return;
            switch (arg_eType)
            {
                case FOAM_DATA_TYPE.FoamTypeBool:
                    {
                        bool value;
                        // Convert.ToBoolean on a string accepts "True" or "False" in any letter
                        // case. Other text, such as "1", throws FormatException.
                        value = string.IsNullOrEmpty(arg_sValue) ? false : Convert.ToBoolean(arg_sValue);
                        arg_oData.setBool(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeChar:
                    {
                        char value;
                        // Only the first character is kept, so "abc" sets 'a'.
                        value = string.IsNullOrEmpty(arg_sValue) ? '\0' : arg_sValue.ToCharArray()[0];
                        arg_oData.setChar(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeUChar:
                    break;
                case FOAM_DATA_TYPE.FoamTypeShort:
                    {
                        short value;
                        // short.Parse and UInt16.Parse use the current culture, while the float
                        // and double cases below use the invariant culture.
                        value = string.IsNullOrEmpty(arg_sValue) ? (short)0 : short.Parse(arg_sValue);

                        arg_oData.setShort(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeUShort:
                    {
                        UInt16 value;
                        value = string.IsNullOrEmpty(arg_sValue) ? (ushort)0 : UInt16.Parse(arg_sValue);

                        arg_oData.setUShort(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeLong:
                    {
                        int value;
                        // Convert.ToInt32 throws FormatException on non-numeric text and
                        // OverflowException on text outside the Int32 range, such as "3000000000".
                        value = string.IsNullOrEmpty(arg_sValue) ? 0 : Convert.ToInt32(arg_sValue);
                        arg_oData.setLong(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeULong:
                    {
                        UInt32 value;
                        value = string.IsNullOrEmpty(arg_sValue) ? (uint)0 : Convert.ToUInt32(arg_sValue);
                        arg_oData.setULong(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeLongLong:
                    {
                        Int64 value;
                        value = string.IsNullOrEmpty(arg_sValue) ? (Int64)0 : Convert.ToInt64(arg_sValue);
                        arg_oData.setLongLong(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeULongLong:
                    {
                        UInt64 value;
                        value = string.IsNullOrEmpty(arg_sValue) ? (ulong)0 : Convert.ToUInt64(arg_sValue);
                        arg_oData.setULongLong(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeFloat:
                    {
                        float value;
                        // The invariant culture makes "3.5" parse as 3.5 whatever the machine's
                        // locale.
                        value = string.IsNullOrEmpty(arg_sValue) ? (float)0 : float.Parse(arg_sValue, CultureInfo.InvariantCulture);
                        arg_oData.setFloat(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeDouble:
                    {
                        double value;
                        value = string.IsNullOrEmpty(arg_sValue) ? (double)0 : Convert.ToDouble(arg_sValue, CultureInfo.InvariantCulture);
                        arg_oData.setDouble(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeString:
                    {
                        string value;
                        value = string.IsNullOrEmpty(arg_sValue) ? "" : arg_sValue;
                        arg_oData.setString(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeStringCrypt:
                    {
                        string value;
                        value = string.IsNullOrEmpty(arg_sValue) ? "" : arg_sValue;
                        arg_oData.setStringCrypt(arg_sName, value, arg_iIndex);
                        break;
                    }
                case FOAM_DATA_TYPE.FoamTypeInvalid:
                    break;
                case FOAM_DATA_TYPE.FoamTypeBinCrypt:
                    break;
                case FOAM_DATA_TYPE.FoamTypeMax:
                    break;
            }
        }

        /// <summary>
        /// Turns a run of sibling item elements into values of arg_oData, reading each item's Name,
        /// DataType, Value and Index children; a missing Index counts as 0 and a missing Name as
        /// empty. After an item is applied, its own children are walked again into arg_oData, and
        /// then the item is marked handled="1". Elements already marked are skipped, which keeps
        /// the second walk from applying children that the sub-unit branch already used.
        /// </summary>
        private void ParseXML2SubUnit(XmlDocument arg_xdXmlDoc, XmlElement arg_xnXmlElem, ref CsFoamDataUnit arg_oData)
        {
            while (arg_xnXmlElem != null)
            {
                XmlNode node = arg_xnXmlElem.Attributes.GetNamedItem("handled");
                if (node != null)
                {
                    // Only the exact value "1" causes a skip. An element with any other handled
                    // value is processed, and the value is then overwritten with "1".
                    if (node.Value == "1")
                    {
                        arg_xnXmlElem = arg_xnXmlElem.NextSibling as XmlElement;
                        continue;
                    }
                }

                // Because the unit is passed by ref, a null unit is replaced by a new one that the
                // caller also sees.
                if (arg_oData == null)
                    arg_oData = new CsFoamDataUnit(true);

                // If isData is false, the whole sibling walk ends here, not just this element.
                if (!arg_oData.isData())
                    return;

                // An item is an element with the children the serializer writes (Name, DataType,
                // Value, Index); any other element lands as type 0 and sets nothing.
                node = arg_xnXmlElem.SelectSingleNode("Name");
                string sName = node != null ? node.InnerText : string.Empty;

                node = arg_xnXmlElem.SelectSingleNode("DataType");
                int eType = node != null ? (int)new SerFoamData().DeserializeDataType(node.InnerText) : 0;

                node = arg_xnXmlElem.SelectSingleNode("Value");
                string sValue = node != null ? node.InnerText : string.Empty;

                node = arg_xnXmlElem.SelectSingleNode("Index");
                // Convert.ToInt32 throws on non-numeric Index text, and the exception is not
                // caught here.
                int nIndex = node != null ? Convert.ToInt32(node.InnerText) : 0;

                // "STRUCT" reads back as FoamTypeDataUnit.
                if (eType == (int)FOAM_DATA_TYPE.FoamTypeDataUnit)
                {
                    CsFoamDataUnit oSubData = new CsFoamDataUnit(true);
                    // The nested items are read from the element's first child onward into their
                    // own unit, which is then inserted under the item's Name and Index.
                    ParseXML2SubUnit(arg_xdXmlDoc, arg_xnXmlElem.FirstChild as XmlElement, ref oSubData);
                    arg_oData.insertElementAsSubUnit(ref oSubData, sName, nIndex);
                }
                else
                    SetFoamData((FOAM_DATA_TYPE)eType, sName, sValue, nIndex, ref arg_oData);

                // Children already used by the sub-unit branch are marked handled by now, so this
                // walk reaches only children that have not been visited.
                ParseXML2SubUnit(arg_xdXmlDoc, arg_xnXmlElem.FirstChild as XmlElement, ref arg_oData);

                node = arg_xnXmlElem.Attributes.GetNamedItem("handled");
                if (node != null)
                {
                    // The attribute is added to the in-memory document only; the XML file is not
                    // written back.
                    node.Value = "1";
                    arg_xnXmlElem.Attributes.SetNamedItem(node);
                }
                else
                {
                    XmlAttribute attr = arg_xdXmlDoc.CreateAttribute("handled");
                    attr.Value = "1";
                    arg_xnXmlElem.Attributes.Append(attr);
                }

                // A non-element sibling, such as text or a comment, makes the cast null and ends
                // the walk, so elements after it are not reached.
                arg_xnXmlElem = arg_xnXmlElem.NextSibling as XmlElement;
            }
        }

        /// <summary>
        /// Only "SerFoamData" elements, as the serializer writes them, become data. Their children are
        /// still walked as plain items. Every element visited is marked handled.
        /// </summary>
        private void ParseXML2Data(XmlDocument arg_xdXmlDoc, XmlElement arg_xnXmlElem, ref CsFoamDataUnit arg_oData)
        {
            while (arg_xnXmlElem != null)
            {
                XmlNode node = arg_xnXmlElem.Attributes.GetNamedItem("handled");
                if (node != null)
                {
                    if (node.Value == "1")
                    {
                        arg_xnXmlElem = arg_xnXmlElem.NextSibling as XmlElement;
                        continue;
                    }
                }

                string sName = arg_xnXmlElem.Name;
                node = arg_xnXmlElem.Attributes.GetNamedItem("xsi:type");
                string sType = node != null ? node.Value : "";
                string sValue = arg_xnXmlElem.Value;

                // An element with any other name adds nothing itself, but the walk below still
                // passes its children to ParseXML2SubUnit. There, elements that hold Name,
                // DataType, Value and Index children do become data.
                if (sName == "SerFoamData")
                {
                    if (arg_oData == null)
                        arg_oData = new CsFoamDataUnit(true);

                    if (!arg_oData.isData())
                        return;

                    node = arg_xnXmlElem.SelectSingleNode("Name");
                    string sDataName = node != null ? node.InnerText : string.Empty;

                    node = arg_xnXmlElem.SelectSingleNode("DataType");
                    int iDataType = node != null ? (int)new SerFoamData().DeserializeDataType(node.InnerText) : 0;

                    node = arg_xnXmlElem.SelectSingleNode("Value");
                    string sDataValue = node != null ? node.InnerText : string.Empty;

                    node = arg_xnXmlElem.SelectSingleNode("Index");
                    int iDataIndex = node != null ? Convert.ToInt32(node.InnerText) : 0;

                    // Same sub-unit handling as ParseXML2SubUnit: the nested items under this
                    // element go into their own unit, which is then inserted under the element's
                    // Name and Index.
                    if (iDataType == (int)FOAM_DATA_TYPE.FoamTypeDataUnit)
                    {
                        CsFoamDataUnit oSubData = new CsFoamDataUnit(true);
                        ParseXML2SubUnit(arg_xdXmlDoc, arg_xnXmlElem.FirstChild as XmlElement, ref oSubData);
                        arg_oData.insertElementAsSubUnit(ref oSubData, sDataName, iDataIndex);
                    }
                    else
                        SetFoamData((FOAM_DATA_TYPE)iDataType, sDataName, sDataValue, iDataIndex, ref arg_oData);
                }

                // For a data-unit element, the call above has just marked its children handled, so
                // this pass skips them.
                ParseXML2SubUnit(arg_xdXmlDoc, arg_xnXmlElem.FirstChild as XmlElement, ref arg_oData);

                node = arg_xnXmlElem.Attributes.GetNamedItem("handled");
                if (node != null)
                {
                    node.Value = "1";
                    arg_xnXmlElem.Attributes.SetNamedItem(node);
                }
                else
                {
                    XmlAttribute attr = arg_xdXmlDoc.CreateAttribute("handled");
                    attr.Value = "1";
                    arg_xnXmlElem.Attributes.Append(attr);
                }

                arg_xnXmlElem = arg_xnXmlElem.NextSibling as XmlElement;
            }
        }

        /// <summary>
        /// Builds the destination by joining ConnType, Port and, unless ConnType is exactly
        /// "file/", a slash and Server. For example, ConnType "tcp:", Port "5000" and Server "host"
        /// give "tcp:5000/host", while ConnType "file/" with Port "out" gives "file/out". Missing
        /// children count as empty text. A null element leaves the destination unchanged.
        /// </summary>
        private string ParseXML2Connection(XmlElement arg_xnXmlElem, ref string arg_sDestination)
        {
            if (arg_xnXmlElem != null)
            {
                XmlNode node = arg_xnXmlElem.SelectSingleNode("ConnType");
                string sType = node != null ? node.InnerText : "";

                node = arg_xnXmlElem.SelectSingleNode("Port");
                string sPort = node != null ? node.InnerText : "";

                node = arg_xnXmlElem.SelectSingleNode("Server");
                string sServer = node != null ? node.InnerText : "";

                arg_sDestination  = sType;
                arg_sDestination += sPort;
                arg_sDestination += sType == "file/" ? "" : "/" + sServer;
            }

            return arg_sDestination;
        }

        /// <summary>
        /// Only the children of the root are looked at. "Connection" sets the destination and
        /// "Data" feeds its first child to ParseXML2Data. A later Connection overwrites an earlier
        /// one.
        /// </summary>
        private void ParseXML(XmlDocument arg_xdXmlDoc, XmlElement arg_xnXmlElem, ref string arg_sDestination, ref CsFoamDataUnit arg_oData)
        {
            while (arg_xnXmlElem != null)
            {
                string sName = arg_xnXmlElem.Name;
                XmlNode node = arg_xnXmlElem.Attributes.GetNamedItem("xsi:type");
                string sType = node != null ? node.Value : "";
                string sValue = arg_xnXmlElem.Value;

                // The returned string is not used here, because the destination also comes back
                // through the ref parameter.
                if (sName == "Connection")
                    ParseXML2Connection(arg_xnXmlElem, ref arg_sDestination);

                // Only the Data element's first child is passed. ParseXML2Data then follows its
                // siblings, so every item under Data is read.
                if (sName == "Data")
                    ParseXML2Data(arg_xdXmlDoc, arg_xnXmlElem.FirstChild as XmlElement, ref arg_oData);

                arg_xnXmlElem = arg_xnXmlElem.NextSibling as XmlElement;
            }
        }

        /// <summary>
        /// Opens a CsFoamConnection for the destination and sends the unit only when the connection
        /// reports IsOk and the unit reports isData. In any other case nothing is sent and nothing
        /// is reported. The connection is held only in a local variable and is not kept after the
        /// call.
        /// </summary>
        private void FoamIt(string arg_sDestination, ref CsFoamDataUnit arg_oData)
        {
            CsFoamConnection oHdl = new CsFoamConnection(arg_sDestination);

            if (oHdl.IsOk())
            {
                if (oHdl.IsOk() && arg_oData.isData())
                {
                    oHdl.sendData(ref arg_oData);

                    if (oHdl.disconnectFromServer())
                    {
                        oHdl = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the XML file at the given path into a CsFoamDataUnit and,
        /// if requested and a connection is described, sends the data to that connection
        /// </summary>
        /// <param name="arg_sXmlPath">Path of the XML file</param>
        /// <param name="arg_bSendDataUnitToConnection">True to send the data to the connection described in the file</param>
        /// <returns>The data read from the file</returns>
        public CsFoamDataUnit ParseXML(string arg_sXmlPath, bool arg_bSendDataUnitToConnection)
        {
            XmlDocument oDoc = new XmlDocument();
            // A null XmlResolver stops the document from fetching external DTDs or entities while
            // it loads.
            oDoc.XmlResolver = null;
            // Load throws on a missing file or malformed XML, and nothing on this path catches it.
            oDoc.Load(arg_sXmlPath);
            XmlElement oRoot = oDoc.DocumentElement;

            CsFoamDataUnit oData = new CsFoamDataUnit(true);
            string sDestination = null;

            // If the root has no children, or its first child is not an element, the cast gives
            // null and an empty unit is returned.
            ParseXML(oDoc, oRoot.FirstChild as XmlElement, ref sDestination, ref oData);

            // Sending needs both a non-empty destination, which exists only if a Connection
            // element was found, and the caller's flag. The data unit is returned either way.
            if (!string.IsNullOrEmpty(sDestination) & arg_bSendDataUnitToConnection)
                FoamIt(sDestination, ref oData);

            return oData;
        }

    }
}
