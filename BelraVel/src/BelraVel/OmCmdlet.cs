/*
 * Base for most cmdlets in this assembly. ProcessRecord calls the subclass's Run once per input
 * record. If Run throws, it first writes a reflection dump of the exception to the debug stream
 * and then rethrows it. Object2String builds that dump by listing an object's public properties,
 * recursing into array elements until a depth budget runs out.
 */
using System;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.Reflection;

namespace BelraVel
{
    /// <summary>
    /// Subclasses put all per-record work in Run and do not override ProcessRecord, so they get the
    /// exception dump.
    /// </summary>
    public abstract class OmCmdlet : PSCmdlet
    {
        /// <summary>
        /// Called once per pipeline record from ProcessRecord.
        /// </summary>
        public abstract void Run();

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }
        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            try
            {
                Run();
            }
            catch (Exception e)
            {
                // The dump lists only the properties of the Exception type, not those added by a
                // derived exception. It appears only when debug output is enabled.
                WriteDebug(Object2String(e, typeof(Exception), 2, 2));
                throw e;
            }
        }

        /// <summary>
        /// Returns obj.ToString() followed by one line per readable public property of objType,
        /// indented by indentLevel*2 spaces. reflectionDepth goes down by one on each recursion.
        /// Starting at 2, array elements are expanded at 1 and 0, and a further level returns the
        /// depth marker.
        /// </summary>
        public static string Object2String(object obj, Type objType, int indentLevel, int reflectionDepth)
        {
            if (reflectionDepth < 0)
            {
                return "<reflection depth exceeded>";
            }

            StringBuilder sb = new StringBuilder();
            string indent = new string(' ', indentLevel * 2);
            {
                // A null obj throws here. In nested calls the caller's catch drops that element or
                // property.
                sb.AppendLine(obj.ToString());
                foreach (PropertyInfo pi in objType.GetProperties())
                {
                    try
                    {
                        // Each array element is dumped with the array's element type, one level
                        // deeper. A null array throws inside the foreach and that property is
                        // skipped.
                        if (pi.PropertyType.IsArray )
                        { // arrays
                            try
                            {
                                sb.AppendLine(string.Format("{0}{1}[]: ", indent, pi.Name));
                                foreach (object o in (Array)pi.GetValue(obj, null))
                                {
                                    sb.AppendLine(Object2String(o, pi.PropertyType.GetElementType(), indentLevel + 1, reflectionDepth - 1));
                                }
                                continue;
                            }
                            catch
                            {
                                continue; 
                            }
                        }
                        
                        // Enums and value types print on one line through their own formatting.
                        if (pi.PropertyType.IsEnum )
                        {
                           sb.AppendLine(string.Format("{0}{1}: {2}", indent, pi.Name, pi.GetValue(obj, null))); 
                        } else if (pi.PropertyType.IsValueType  ) {  // int, etc
                            sb.AppendLine(string.Format("{0}{1}: {2}", indent, pi.Name, pi.GetValue(obj, null)));
                        } else if (pi.PropertyType.IsGenericParameter) { // custom object
                            sb.Append(string.Format("{0}{1}: ", indent, pi.Name));
                            sb.AppendLine(Object2String(pi.GetValue(obj, null), pi.PropertyType, indentLevel + 1, reflectionDepth - 1));
                          
                        } else {
                                // Other reference types print their ToString text, or nothing
                                // after the colon when null.
                                sb.AppendLine(string.Format("{0}{1}: {2}", indent, pi.Name, pi.GetValue(obj, null)));
                            
                        }
                        
                        
                    }
                    catch
                    {
                         // failed to convert object f type to string
                    }
                }
            }
            return sb.ToString();
        }
    }
}
