/*
 * Gets the box's version information through the base class's Run("omgversion"). If the result is
 * an XmlNode, each child becomes a NameValue: names containing "userfs", or exactly "omg" or
 * "omg2", give UserFS, "modules" gives Modules and "utilities" gives Utils. Each value is the
 * child's "version" text. Other results go through omg.GetVersion(), or are written as they stand
 * with RawOutput. Exceptions are written as output objects, not raised.
 */
using System;
using System.Management.Automation;
using System.Xml;
using TalvoBex;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmVersion")]
  public class GetOmVersion : OmgInfoCmdlet
  {
    public override void Run( )
    {
      Object omgInfoObj = null;
      try
      {
        omgInfoObj = Run("omgversion");
        if (omgInfoObj is XmlNode)
        {
          NameValueList l = new NameValueList();
          foreach (XmlNode node in omgInfoObj as XmlNode)
          {
            if (node != null)
            {
              // The checks run in order, so a name containing both "userfs" and "modules" yields
              // only UserFS; unmatched names are skipped.
              if (node.Name.Contains("userfs") ||
                  node.Name.CompareTo("omg") == 0 || node.Name.CompareTo("omg2") == 0)
                l.Add(new NameValue("UserFS", SafeXml.InnerTextEmptyIfNull(node, "version")));
              else if (node.Name.Contains("modules"))
                l.Add(new NameValue("Modules", SafeXml.InnerTextEmptyIfNull(node, "version")));
              else if (node.Name.Contains("utilities"))
                l.Add(new NameValue("Utils", SafeXml.InnerTextEmptyIfNull(node, "version")));
            }
          }

          WriteObject(l.ToArray());
        }
        else
        {
          if (!RawOutput)
            WriteObject(omg.GetVersion());
          else
            WriteObject(omgInfoObj);
        }
      }
      catch (Exception ex)
      {
        WriteObject(ex);
      }

      return;
    }
  }
}
