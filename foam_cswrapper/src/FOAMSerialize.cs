/*
 * Stores a connection setting and a list of named, typed values, and saves them to or loads them
 * from XML through XmlSerializer. Each enum is held in an XmlIgnore property and written through a
 * string XmlType property, so the XML carries text tokens instead of enum names. The paired
 * Serialize/Deserialize methods convert between enum and token. FOAMSerializer holds one
 * SerFoamConn and a list of SerFoamData; Write serializes the whole graph to a UTF-16 file, and
 * Read builds a new instance from that file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;


namespace foam_cswrapper
{
    //
    // Class: SerFoamConn
    // Desc: Class for serializing the connection settings
    //
    [Serializable]
    public class SerFoamConn
    {
        private FoamConnectionType m_fctConnectionType;
        private string m_sPort;
        private string m_sServer;

        /// <summary>
        /// Tokens end with a slash. A value outside the four cases falls back to "tcp/", the same
        /// text as TCP.
        /// </summary>
        public string SerializeConnType(FoamConnectionType arg_fctType)
        {
            switch (arg_fctType)
            {
                case FoamConnectionType.FILE: return "file/";
                case FoamConnectionType.SNFS: return "snfs/";
                case FoamConnectionType.UDP: return "udp/";
                case FoamConnectionType.TCP: return "tcp/";
            }

            return "tcp/";
        }

        /// <summary>
        /// Matches by lower-cased prefix, so "tcp/" from SerializeConnType, "UDP" and "udp/x" are
        /// all accepted. Text matching none of the prefixes becomes TCP.
        /// </summary>
        public FoamConnectionType DeserializeConnType(string arg_sType)
        {
            if( arg_sType.ToLower().StartsWith("file"))
                return FoamConnectionType.FILE;

            if( arg_sType.ToLower().StartsWith("snfs"))
                return FoamConnectionType.SNFS;

            if( arg_sType.ToLower().StartsWith("udp"))
                return FoamConnectionType.UDP;

            return FoamConnectionType.TCP;
        }

        /// <summary>
        /// Kept out of the XML; XmlType writes this value as text under the element name ConnType.
        /// </summary>
        [XmlIgnore]
        public FoamConnectionType ConnType
        {
            set { m_fctConnectionType = value; }
            get { return m_fctConnectionType; }
        }


        [XmlElement("ConnType")]
        public string XmlType
        {
            // Round trip example: TCP is written as "tcp/", which matches no file, snfs or udp
            // prefix and so reads back as TCP.
            set { ConnType = DeserializeConnType( value ); }
            get { return SerializeConnType(ConnType); }
        }
        

        public string Port
        {
            set { m_sPort = value; }
            get { return m_sPort; }
        }

        public string Server
        {
            set { m_sServer = value; }
            get { return m_sServer; }
        }


        /// <summary>
        /// Nested type, so code outside this class names it SerFoamConn.FoamConnectionType.
        /// </summary>
        public enum FoamConnectionType
        {
            TCP,
            UDP,
            FILE,
            SNFS
        }

        public SerFoamConn()
        {
        }

        public SerFoamConn(FoamConnectionType arg_fctType, string arg_sPort, string arg_sServer)
        {
           // Sets the fields directly rather than through the properties.
           m_fctConnectionType = arg_fctType;
           m_sPort = arg_sPort;
           m_sServer = arg_sServer;
        }

        public override string ToString()
        {
            // Example: TCP, port "5000", server "host" gives "tcp//5000/host", because the token
            // already ends in a slash.
            return String.Format("{0}/{1}/{2}", SerializeConnType(ConnType), Port, Server);
        }
    }


    [Serializable]
    public class SerFoamData
    {
        private string m_sName;
        private FOAM_DATA_TYPE m_fdtFoamType;
        private object m_objValue;
        private int m_iArrayIndex;

        public string Name
        {
            set { m_sName = value; }
            get { return m_sName; }
        }

        [XmlIgnore]
        public FOAM_DATA_TYPE DataType
        {
            // Values above FoamTypeMax are stored as FoamTypeInvalid, so an unknown cast
            // integer never reaches serialization as a raw number.
            set { m_fdtFoamType = value > FOAM_DATA_TYPE.FoamTypeMax ? FOAM_DATA_TYPE.FoamTypeInvalid : value; }
            get { return m_fdtFoamType; }
        }

        /// <summary>
        /// Written as the DataType element; reading it assigns through DataType, so its range clamp
        /// applies.
        /// </summary>
        [XmlElement("DataType")]
        public string XmlType
        {
          set { DataType = DeserializeDataType(value); }
          get { return SerializeDataType(DataType); }
        }
        
        /// <summary>
        /// FoamTypeStruct and FoamTypeDataUnit both become "STRUCT". Any other value,
        /// FoamTypeInvalid included, becomes "UNKNOWN".
        /// </summary>
        public string SerializeDataType(FOAM_DATA_TYPE arg_fdType)
        {
            switch (arg_fdType)
            {
                case FOAM_DATA_TYPE.FoamTypeBool: return "BOOL";
                case FOAM_DATA_TYPE.FoamTypeChar: return "CHAR";
                case FOAM_DATA_TYPE.FoamTypeShort: return "SHORT";
                case FOAM_DATA_TYPE.FoamTypeUShort: return "USHORT";
                case FOAM_DATA_TYPE.FoamTypeLong: return "LONG";
                case FOAM_DATA_TYPE.FoamTypeULong: return "ULONG";
                case FOAM_DATA_TYPE.FoamTypeLongLong: return "LONGLONG";
                case FOAM_DATA_TYPE.FoamTypeULongLong: return "ULONGLONG";
                case FOAM_DATA_TYPE.FoamTypeFloat: return "FLOAT";
                case FOAM_DATA_TYPE.FoamTypeDouble: return "DOUBLE";
                case FOAM_DATA_TYPE.FoamTypeString: return "STRING";
                case FOAM_DATA_TYPE.FoamTypeStringCrypt: return "STRINGCRYPT";
                case FOAM_DATA_TYPE.FoamTypeUChar: return "UCHAR";
                case FOAM_DATA_TYPE.FoamTypeFile: return "FILE";
                case FOAM_DATA_TYPE.FoamTypeBin: return "BIN";
                case FOAM_DATA_TYPE.FoamTypeStruct: return "STRUCT";
                case FOAM_DATA_TYPE.FoamTypeDataUnit: return "STRUCT";
            }

            return "UNKNOWN";
        }

        /// <summary>
        /// Exact, case-sensitive match. "STRUCT" always returns FoamTypeDataUnit, so a
        /// FoamTypeStruct value reads back as FoamTypeDataUnit. "UNKNOWN", null and any other text
        /// give FoamTypeInvalid.
        /// </summary>
        public FOAM_DATA_TYPE DeserializeDataType( string arg_sType )
        {
            switch (arg_sType)
            {
                case "BOOL": return FOAM_DATA_TYPE.FoamTypeBool;
                case "CHAR": return FOAM_DATA_TYPE.FoamTypeChar;
                case "SHORT": return FOAM_DATA_TYPE.FoamTypeShort;
                case "USHORT": return FOAM_DATA_TYPE.FoamTypeUShort;
                case "LONG": return FOAM_DATA_TYPE.FoamTypeLong;
                case "ULONG": return FOAM_DATA_TYPE.FoamTypeULong;
                case "LONGLONG": return FOAM_DATA_TYPE.FoamTypeLongLong;
                case "ULONGLONG": return FOAM_DATA_TYPE.FoamTypeULongLong;
                case "FLOAT": return FOAM_DATA_TYPE.FoamTypeFloat;
                case "DOUBLE": return FOAM_DATA_TYPE.FoamTypeDouble;
                case "STRING": return FOAM_DATA_TYPE.FoamTypeString;
                case "STRINGCRYPT": return FOAM_DATA_TYPE.FoamTypeStringCrypt;
                case "UCHAR": return FOAM_DATA_TYPE.FoamTypeUChar;
                case "FILE": return FOAM_DATA_TYPE.FoamTypeFile;
                case "BIN": return FOAM_DATA_TYPE.FoamTypeBin;
                case "STRUCT": return FOAM_DATA_TYPE.FoamTypeDataUnit;
            }

            return FOAM_DATA_TYPE.FoamTypeInvalid;
        }

        /// <summary>
        /// Declared as object, so XmlSerializer records the runtime type of the value in the XML
        /// along with the value.
        /// </summary>
        public object Value
        {
            set { m_objValue = value; }
            get { return m_objValue; }
        }

        /// <summary>
        /// Element position, written with Name in ToString; the three-argument constructor sets it
        /// to 0.
        /// </summary>
        public int Index
        {
           set { m_iArrayIndex = value; }
           get { return m_iArrayIndex; }
        }




        public SerFoamData()
        {
        }

        /// <summary>
        /// Assigns m_fdtFoamType directly, so a type above FoamTypeMax is not clamped to
        /// FoamTypeInvalid as the DataType setter would do.
        /// </summary>
        public SerFoamData(string arg_sName, FOAM_DATA_TYPE arg_fdtType, object arg_objValue, int arg_iIndex)
        {
           m_sName = arg_sName;
           m_fdtFoamType = arg_fdtType;
           m_objValue = arg_objValue;
           m_iArrayIndex = arg_iIndex;
        }

        public SerFoamData(string arg_sName, FOAM_DATA_TYPE arg_fdtType, object arg_objValue)
        {
           m_sName = arg_sName;
           m_fdtFoamType = arg_fdtType;
           m_objValue = arg_objValue;
           m_iArrayIndex = 0;
        }

        public override string ToString()
        {
            // Example: a LONG named speed at index 2 holding 10 gives "LONG speed[2]=10".
            return String.Format("{0} {1}[{2}]={3}", SerializeDataType(DataType), Name, Index, Value);
        }
    }



    //
    // Class: FOAM Serializer
    // Desc: Main class for handling serialization of FOAM communication data
    //
    [Serializable]
    [XmlInclude(typeof(SerFoamData)), XmlInclude(typeof(SerFoamConn))]
    public class FOAMSerializer
    {
        private SerFoamConn m_oFoamConn;
        private List<SerFoamData> m_arlFoamData;

        public SerFoamConn Connection
        {
           set { m_oFoamConn = value; }
           get { return m_oFoamConn; }
        }

        public List<SerFoamData> Data
        {
           set { m_arlFoamData = value; }
           get { return m_arlFoamData; }
        }



        /// <summary>
        /// Starts with an empty connection and an empty list, so Write on a fresh instance yields
        /// valid XML. XmlSerializer also needs this parameterless constructor to create the object
        /// while reading.
        /// </summary>
        public FOAMSerializer()
        {
            m_oFoamConn = new SerFoamConn();
            m_arlFoamData = new List<SerFoamData>();
        }

        /// <summary>
        /// Reads the fixed file foamserialize.xml as UTF-16, the file Write() produces. The
        /// result is a new instance and this object is left unchanged.
        /// </summary>
        public FOAMSerializer Read()
        {
            
            // The relative file name is resolved against the process's current working directory.
            StreamReader strmRead = new StreamReader("foamserialize.xml", Encoding.Unicode);
            FOAMSerializer ser = ReadFromStream(strmRead);
            strmRead.Close();

            return ser;
        }

        /// <summary>
        /// A null reader returns null instead of throwing. XML that does not match the type makes
        /// Deserialize throw InvalidOperationException.
        /// </summary>
        public FOAMSerializer ReadFromStream( StreamReader reader )
        {
            if (reader == null)
                return null;

            // Uses the runtime type of this instance, and the result is cast back to
            // FOAMSerializer.
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            FOAMSerializer fser = (FOAMSerializer)serializer.Deserialize(reader);

            return fser;
        }

        public void Write()
        {
            // Default output file, the one Read() loads.
            Write("foamserialize.xml");
        }

        public void Write(string arg_sTargetFile)
        {
            // The false argument overwrites an existing file. Encoding.Unicode writes UTF-16
            // little-endian, the encoding Read expects.
            StreamWriter strmWriter = new StreamWriter(arg_sTargetFile, false, Encoding.Unicode);
            WriteToStream(strmWriter);
            strmWriter.Close();
        }

        /// <summary>
        /// A null writer is ignored. The writer is not closed here, so closing it is the caller's
        /// task.
        /// </summary>
        public void WriteToStream(StreamWriter writer)
        {
            if (writer == null)
                return;
            
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(writer, this);
        }


    }
}
