/*
 * Defines the shared data of a recorded event (time, name, identifiers, type and artifact) plus
 * the interceptor attached to it, and renders an event as a one-line summary or as an ItemRow XML
 * element.
 */
using System.Xml.Linq;
using System.Xml.Serialization;
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using InterceptorModel;

namespace EventRecordModel
{
/// <summary>
///  AbstractEvent represents a super class of an event that can be the target of an interceptor event
/// </summary>
public abstract class AbstractEvent
{
    public DateTime EventDate { get; set; }
    public String TypeName { get; set; }
    public int EventID {get; set;}
    public String Guid {get; set;}
    public String Name { get; set; }
    public String ArtifactReference {get;set;}
    public String Class1 { get; set; }

    /// <summary>
    /// Set by EventLogConfiguration.EngageMonitoring and null when the event's type is Disabled or
    /// matches no known type.
    /// </summary>
    public virtual AbstractInterceptor Interceptor {get; set; }

    public override string ToString()
    {
      return Name + " Guid:" + Guid + " ID:" + EventID.ToString() + " IT:" + TypeName;
    }

    /// <summary>
    /// Writes TypeName under the element name TypeID, and saveEventInterestTable gathers these rows
    /// under a CommandGUIDs root.
    /// </summary>
    public virtual XElement ToXElement()
    {
      return
          new XElement("ItemRow",
            new XElement("Name", Name),
            new XElement("ID", EventID),
            new XElement("Guid", Guid),
            new XElement("TypeID", TypeName)
          );
    }
  }
}
