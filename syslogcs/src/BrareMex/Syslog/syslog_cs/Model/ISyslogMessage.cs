/*
 * Shared model for parsed syslog messages. The enums name the message format, the severity and the
 * facility. The interface lists the header parts and decoded values that both the RFC 3164 and RFC
 * 5424 message classes expose. The parsers cast numbers taken from PRIVAL straight to
 * SyslogSeverity and SyslogFacility, so the declaration order of the enum members sets the numeric
 * value each name stands for.
 */
namespace BrareMex.Syslog.syslog_cs.Model
{
    /// <summary>
    /// INVALID is member 0, so a default SyslogMessageType reads as INVALID; the two message
    /// classes return their own fixed type instead.
    /// </summary>
    public enum SyslogMessageType
    {
        INVALID,
        RFC3164_BSD,
        RFC5424
    }

    /// <summary>
    /// No member has an explicit value, so each takes its position, 0 for Emergency up to 7 for
    /// Debug, as the trailing numbers record; reordering members would change what a parsed number
    /// maps to.
    /// </summary>
    public enum SyslogSeverity
    {
        Emergency,      //0       Emergency: system is unusable  
        Alert,          //1       Alert: action must be taken immediately 
        Critical,       //2       Critical: critical conditions
        Error,          //3       Error: error conditions 
        Warning,       //4       Warning: warning conditions 
        Notice,         //5       Notice: normal but significant condition 
        Informational,  //6       Informational: informational messages 
        Debug           //7       Debug: debug-level messages 
    }

    /// <summary>
    /// Positions run from 0 to 23 as noted; a cast from a larger number still succeeds in C# but
    /// gives a value with no named member.
    /// </summary>
    public enum SyslogFacility
    {
        kernelMessages,                          //0
        userLevelMessages,                       //1
        mailSystem,                              //2
        systemDaemons,                           //3
        securityAuthorizationMessages,           //4
        messagesGeneratedInternallyBySyslogd,    //5
        linePrinterSubsystem,                    //6
        networkNewsSubsystem,                    //7
        UUCPSubsystem,                           //8
        cronDaemon,                              //9
        securityAuthorizationPrivMessages,       //10
        FTPDaemon,                               //11
        NTPSubsystem,                            //12
        logAudit,                                //13
        logAlert,                                //14
        clockDaemon,                             //15
        local0,                                  //16
        local1,                                  //17
        local2,                                  //18
        local3,                                  //19
        local4,                                  //20
        local5,                                  //21
        local6,                                  //22
        local7,                                  //23
    }

    /// <summary>
    /// The upper-case string properties hold text as cut from the message, while Severity and
    /// Facility are decoded values that callers may overwrite.
    /// </summary>
    public interface ISyslogMessage
    {
        SyslogMessageType SyslogMsgType { get; }
        byte[] RawBuffer { get; }
        string RawMessage { get; }
        string PRI { get; }
        string PRIVAL { get; }
        string TIMESTAMP { get; }
        string HEADER { get; }
        string HOSTNAME { get; }
        string MSG { get; }
        SyslogSeverity Severity { get; set; }
        SyslogFacility Facility { get; set; }
    }
}
